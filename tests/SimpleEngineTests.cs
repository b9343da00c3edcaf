/*
 * Unit tests check SimpleEngine's processes, messages, tweens, pool and curve functions by calling
 * them directly, with no game window; one further test runs the exception screen on its own
 * thread. The engine tests step processes by hand with Start and Process(0), and record what
 * listeners and update targets receive in an Inbox. Tests whose results depend on time per step
 * set SECore.elapsedTime first. ErrorScreenTests renders the first frame offscreen, counts its
 * white pixels, then queues Escape through PlayedCell.keysDown so that Run returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;
using Xunit;

namespace CellTests
{
    /// <summary>Records the names of the messages it receives.</summary>
    class Inbox : IMessageReceiver, IUpdatable
    {
        public List<string> names = new List<string>();
        public List<float> values = new List<float>();
        /// <summary>
        /// Runs after each message is recorded, so a test can act in the middle of a send.
        /// </summary>
        public Action then;
        public void MessageReceived(SEMessage message) { names.Add(message.name); then?.Invoke(); }
        public void Update(float value) { values.Add(value); }
    }

    public class SimpleEngineTests
    {
        static SimpleEngineTests()
        {
            // Starts the shared stopwatch only when no other class has, then initialises SECore.
            if (SECore.stopwatch == null) { SECore.stopwatch = Stopwatch.StartNew(); }
            SECore.Initialize();
        }

        static void RunUntilDone(IProcessable p, int maxSteps = 100)
        {
            // Calls Process until it reports true or maxSteps calls pass, so a process that never
            // ends fails its assert instead of hanging.
            for (int i = 0; i < maxSteps && !p.Process(0); i++) { }
        }

        [Fact]
        public void ProcessRunsChildrenInOrderAndSendsDoneOnce()
        {
            List<int> order = new List<int>();
            Inbox inbox = new Inbox();
            SEProcess p = new SEProcess();
            p.Add(new SEDelegator(o => order.Add(1)));
            p.Add(new SEDelegator(o => order.Add(2)));
            p.Listeners.Add(inbox);
            p.Start(0);
            RunUntilDone(p);
            Assert.Equal(new[] { 1, 2 }, order);
            // The extra Process after completion checks that Done is sent once, not again.
            p.Process(0);
            Assert.Single(inbox.names.FindAll(n => n == "Done"));
        }

        /// <summary>A listener's handling makes another process send: both sends reach their own listeners, once.</summary>
        [Fact]
        public void ANestedSendLeavesEachListenerItsOwnMessage()
        {
            // Run for both SEProcess and SEPauser: first's handler ends inner while outer is still
            // sending, and second and fourth must each still get exactly one message.
            foreach (Func<IProcessable> make in new Func<IProcessable>[] { () => new SEProcess(), () => new SEPauser() })
            {
                IProcessable outer = make(), inner = make();
                Inbox first = new Inbox(), second = new Inbox(), third = new Inbox(), fourth = new Inbox();
                first.then = () => inner.End();
                outer.Listeners.Add(first);
                outer.Listeners.Add(second);
                inner.Listeners.Add(third);
                inner.Listeners.Add(fourth);
                outer.End();
                Assert.Single(second.names);
                Assert.Single(fourth.names);
            }
        }

        [Fact]
        public void SynchronizerRunsChildrenTogetherAndDropsFinishedOnes()
        {
            // 100 per step against a pause of 300. The first Process runs the delegator and drops
            // it, leaving one child; the second is still waiting; the third completes.
            SECore.elapsedTime = 100;
            SEProcess p = new SEProcess();
            p.Processor = new SEProcessSynchronizer();
            SEPauser slow = new SEPauser(300);
            int ticks = 0;
            p.Add(slow);
            p.Add(new SEDelegator(o => ticks++));
            p.Start(0);
            Assert.False(p.Process(0));
            Assert.Equal(1, ticks);
            Assert.Single(p.Processables);
            Assert.False(p.Process(0));
            Assert.True(p.Process(0));
        }

        [Fact]
        public void PauserWaitsForItsConditionOrItsMessage()
        {
            bool open = false;
            SEPauser until = new SEPauser();
            until.Until = now => open;
            until.Start(0);
            // Until is polled on each Process: false while open is false, true once it is set.
            Assert.False(until.Process(0));
            open = true;
            Assert.True(until.Process(0));

            SEProcess sender = new SEProcess();
            SEPauser waiter = new SEPauser(sender, "Go");
            waiter.Start(0);
            Assert.False(waiter.Process(0));
            SEMessage go = default(SEMessage);
            go.name = "Go";
            go.from = sender;
            // A Go message from the sender given to the pauser ends its wait.
            waiter.MessageReceived(go);
            Assert.True(waiter.Process(0));
        }

        [Fact]
        public void DelayedMessageIsDeliveredByTheProcessHost()
        {
            SEProcess host = new SEProcess();
            host.Processor = new SEProcessSynchronizer();
            SEProcess old = SECore.ProcessHost;
            // Swapped in as the host and restored in finally, so the delayed message reaches the
            // inbox only when this host processes.
            SECore.ProcessHost = host;
            try
            {
                host.Start(0);
                Inbox inbox = new Inbox();
                SECore.SendMessageDelayed("Later", inbox);
                Assert.Empty(inbox.names);
                host.Process(0);
                Assert.Equal(new[] { "Later" }, inbox.names);
            }
            finally { SECore.ProcessHost = old; }
        }

        [Fact]
        public void TweenerLandsOnItsEndValue()
        {
            // 400 per step over 1000 from 10 to 20 gives 10, 14 and 18, then 20 at 1200, where the
            // time is held at the end and Done is sent.
            SECore.elapsedTime = 400;
            Inbox target = new Inbox();
            SETweenerUpdate t = new SETweenerUpdate(target, 1000, 10f, 20f);
            t.Listeners.Add(target);
            t.Start(0);
            RunUntilDone(t);
            Assert.Equal(new[] { 10f, 14f, 18f, 20f }, target.values);
            Assert.Contains("Done", target.names);
        }

        [Fact]
        public void PoolHandsBackReturnedItemsAndInitializesThem()
        {
            // A pool of one: Get sends the item Initialize, Return makes it available again, and a
            // second Get while it is out throws.
            SEPool<SEPauser> pool = new SEPool<SEPauser>(1, () => new SEPauser());
            SEPauser first = pool.Get();
            Assert.Contains("Initialize", first.messagesReceived.Keys);
            pool.Return(first);
            Assert.Same(first, pool.Get());
            Assert.Throws<System.InvalidOperationException>(() => pool.Get());
        }

        [Fact]
        public void FunctionCurvesAtTheirEndsAndMiddle()
        {
            SEFunctionFloat line = new SEFunctionLine();
            line.Start = 2f;
            line.End = 6f;
            // The line from 2 to 6 at 0.5 gives 4; the ease curve is 0 and 1 at its ends and 0.25
            // at the middle.
            Assert.Equal(4f, line.Value(0.5f));
            SEFunctionAccelDecel ease = new SEFunctionAccelDecel();
            Assert.Equal(0f, ease.Value(0f));
            Assert.Equal(0.25f, ease.Value(0.5f));
            Assert.Equal(1f, ease.Value(1f));
        }

        [Fact]
        public void EndCascadesOnlyWhenAskedAndRemovalWaitsForNextProcess()
        {
            SEPauser a = new SEPauser(), b = new SEPauser();
            SEProcess p = new SEProcess();
            p.Add(a);
            p.Add(b);
            p.Start(0);
            // Removal is deferred: p still holds both children until its next Process.
            p.Remove(a);
            Assert.Equal(2, p.Processables.Count);
            p.Process(0);
            Assert.Equal(new IProcessable[] { b }, p.Processables);

            SEPauser c = new SEPauser();
            SEProcess keep = new SEProcess();
            // With EndAllWhenInterrupted false, ending keep leaves c running, while ending p,
            // which is left at its default, ends b.
            keep.EndAllWhenInterrupted = false;
            keep.Add(c);
            keep.Start(0);
            keep.End();
            Assert.False(c.Process(0));
            p.End();
            Assert.True(b.Process(0));
        }
    }

    /// <summary>
    /// The error screen as Main's catch makes it, run while the shared game is not (outside the
    /// "Game" collection): it shows the exception's text, and Escape ends its Run.
    /// </summary>
    public class ErrorScreenTests
    {
        class ShownError : SEExceptionGame
        {
            public int whitePixels = -1;
            public ShownError(string badNews) : base(badNews) { }

            /// <summary>The first frame is drawn into a 1280x720 target, the size the screen asks for, and read back.</summary>
            protected override void Draw(GameTime gameTime)
            {
                // Only the first frame is captured; later frames draw as usual.
                if (whitePixels >= 0)
                {
                    base.Draw(gameTime);
                    return;
                }
                Color[] pixels = new Color[1280 * 720];
                using (RenderTarget2D target = new RenderTarget2D(GraphicsDevice, 1280, 720))
                {
                    GraphicsDevice.SetRenderTarget(target);
                    base.Draw(gameTime);
                    GraphicsDevice.SetRenderTarget(null);
                    target.GetData(pixels);
                }
                // The header lines are green and salmon: only the error text is white.
                whitePixels = pixels.Count(p => p.R == 255 && p.G == 255 && p.B == 255);
                // Queues Escape for the input the screen reads, which is what ends Run.
                PlayedCell.keysDown.Add(Keys.Escape);
            }
        }

        [Fact]
        public void ErrorScreenShowsTheExceptionAndEscapeEndsIt()
        {
            ShownError shown = null;
            bool ran = false;
            Thread thread = new Thread(() =>
            {
                GameHost.UIThread();
                using (shown = new ShownError(new InvalidOperationException("Board lost.").ToString()))
                {
                    shown.Run();
                    ran = true;
                }
            });
            thread.Start();
            // A one-minute bound, so a screen that ignores Escape fails instead of blocking;
            // keysDown is cleared either way, so the queued Escape does not reach later tests.
            bool ended = thread.Join(TimeSpan.FromMinutes(1));
            PlayedCell.keysDown.Clear();
            Assert.True(ended && ran, "Escape did not end the error screen; white pixels " + shown?.whitePixels);
            Assert.True(shown.whitePixels > 0, "no error text on the screen");
        }
    }
}
