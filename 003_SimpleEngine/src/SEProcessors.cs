using System;
using System.Collections.Generic;
using System.Linq;

namespace SimpleEngine
{
    ///-----------------------------------------------------------------
    /// <summary>
    /// SEProcess processes the items listed in Processables property.
    /// There are various ways to process the list and this is controlled
    /// by the Processor interface that defines the multi-processable pattern
    /// to use for the SEProcess object. For example, sequentially: Processable[0], then
    /// Processable[1], then Processable[2], and so forth, waiting for each Processable
    /// to finish before executing the next in the list. Another example, synchronously:
    /// execute Processable[0] and Processable[1] and Processable[2] and so forth, all
    /// at the same time, each at its own pace / 'costo' (cost). We use the
    /// word pattern to signify that it is a choice and option, to make it clear
    /// that each SEProcess can embed a different pattern. An example of how this 
    /// could be useful would be when a process brings up simultaenous 'things'
    /// happening at the same time. There might be a sequential process that happens
    /// not to be 100% linear in terms of the sequence, and using embedded
    /// SEProcess objects with a synchronous pattern would benefit by allowing
    /// actual synchronicity to those objects, as opposed to turning the outer
    /// (top-level) sequential process to a synchronous pattern which would
    /// require setting to N an enumeration for each of the N steps in the process.
    /// </summary>
    public abstract class SEProcessor
    {
        /// <summary>
        /// 0 means process every child. Otherwise the synchronizer processes only children whose
        /// Type shares a bit with this mask.
        /// </summary>
        public int TypeMask = 0;

        abstract public void Start(SEProcess process, long now);
        abstract public bool Process(SEProcess process, long now);
        abstract public void ProcessableAdded(IProcessable processable);
    }

    public class SEProcessSequencer : SEProcessor
    {
        private bool running = false;
        
        /// <summary>
        /// Requires at least one processable; with an empty list this indexes out of range.
        /// </summary>
        override public void Start(SEProcess process, long now)
        {
            running = true;
            process.activeProcessable = 0;
            process.processables[process.activeProcessable].Start(now);
        }
        // Not needed by Sequencer
        override public void ProcessableAdded(IProcessable processable) { }

        override public bool Process(SEProcess process, long now)
        {
            // Remembers the index before stepping, so a Goto issued while the step ran can be
            // detected afterwards.
            int lastIndex = process.activeProcessable;

            // if the doIt returns false, it means the step has
            // not finished. Obviously, in the next call to 
            // Process, the step will still not be done yet.
            if (process.processables[process.activeProcessable].Process(now))
            {
                // If we don't need a once-only binary Goto behavior
                // then simply create a goto loop in a sequence and
                // control execution with the program logic in the caller
                // using, say, events and event handlers
                if (process.activeProcessable != lastIndex)
                {
                    process.processables[process.activeProcessable].Start(now);
                    return false;
                }

                process.activeProcessable++;
                if (process.activeProcessable >= process.processables.Count)
                {
                    // After the last step the index is left on that step rather than one past it.
                    // A further Process call without a Start processes the last step again.
                    process.activeProcessable--;
                    running = false;
                    return true;
                }

                process.processables[process.activeProcessable].Start(now);
            }
            return false;
        }
    }

    /// <summary>
    /// Synchronizer just iterates the processables list and calls process
    /// on each of them, once for each round. It constantly deletes processables
    /// that return done.
    /// </summary>
    public class SEProcessSynchronizer : SEProcessor
    {
        private bool running = false;
        // Needed here because at the moment our lists aren't true 
        // containers, but just lists of references to other objects.
        // Doing real lists would mean we would be creating instances
        // left and right, and we want 'no' or little halt (halt-and-sweep
        // -like garbage collectorn triggering)
        private int[] indicesToDelete = new int[1000];

        override public void Start(SEProcess process, long now)
        {
            running = true;
            // Round-robin cursor. Each Process call resumes where the previous call stopped.
            process.activeProcessable = 0;
            for(int i = 0; i < process.Processables.Count; i++)
            {
                process.Processables[i].Start(now);
            }
        }
        /// <summary>
        /// Children added after Start are started immediately so they join the running round.
        /// Before Start they wait for Start itself.
        /// </summary>
        override public void ProcessableAdded(IProcessable processable)
        {
            if (running)
            {
                processable.Start(SECore.stopwatch.ElapsedMilliseconds);
            }
        }
        override public bool Process(SEProcess process, long now)
        {
            // Foreach ready, we proceed by going wide across
            // our list, processable by processable.

            int howManyProcessables = process.processables.Count;
            // Truncates, for example ratio 0.5 with 7 children gives 3 per call. A ratio small
            // enough to give 0 processes nothing and never completes.
            int numToProcess = (int)(process.ratioToProcess * howManyProcessables);
            // Too simple: just process sequentially across all processables
            // and add any and all done ones to deletion list. Every round.

            {
                int numDeleted = 0;
                if (TypeMask == 0)
                {
                    for (int j = 0; j < numToProcess; j++)
                    {
                        // Children receive the live stopwatch time, not the now passed in.
                        if (process.processables[process.activeProcessable].Process(SECore.stopwatch.ElapsedMilliseconds))
                        {
                            indicesToDelete[numDeleted++] = process.activeProcessable;
                        }

                        process.activeProcessable++;
                        // YOU MUST NPW NOT GO OVER BOUNDS
                        if (process.activeProcessable >= howManyProcessables)
                            process.activeProcessable = 0;
                    }
                }
                else
                {
                    for (int j = 0; j < numToProcess; j++)
                    {
                        // Children not matching the mask still advance the cursor and use up part
                        // of this call's count.
                        if ((process.processables[process.activeProcessable].Type & TypeMask) != 0)
                        {
                            if (process.processables[process.activeProcessable].Process(SECore.stopwatch.ElapsedMilliseconds))
                            {
                                indicesToDelete[numDeleted++] = process.activeProcessable;
                            }
                        }

                        process.activeProcessable++;
                        // YOU MUST NPW NOT GO OVER BOUNDS
                        if (process.activeProcessable >= howManyProcessables)
                            process.activeProcessable = 0;
                    }
                }
                if (numDeleted > 0)
                {
                    // The recorded values are sorted ascending, so removing from the highest down keeps
                    // earlier entries pointing at the same items.
                    Array.Sort(indicesToDelete, 0, numDeleted);
                    for (int j = numDeleted - 1; j >= 0; j--)
                    {
                        process.processables.RemoveAt(indicesToDelete[j]);
                    }

                    if (process.processables.Count == 0)
                    {
                        running = false;
                        return true;
                    }

                    if (process.activeProcessable >= process.processables.Count)
                        process.activeProcessable = 0;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Does not remove finished children. It marks them in done[] and reports completion once the
    /// number marked reaches the child count.
    /// </summary>
    public class SEProcessSynchronizerStatic : SEProcessSynchronizer
    {
        private bool[] done = new bool[16];
        private int numDone = 0;

        override public void Start(SEProcess process, long now)
        {
            if (done.Length < process.processables.Count)
            {
                // Grows with 64 spare slots, so small additions after a restart do not reallocate.
                done = new bool[process.processables.Count + 64];
            }
            // although we should time this, I strongly feel that
            // initialization of 64 bit entries is likely to be
            // swamped by any RenderStateChange
            // So, for example, if 'done' were a Gust or Vector
            // datatype wherein one zeroed 4 indices at a time,
            // maybe, only maybe, it would make a difference,
            // although I cannot imagine why it would do so
            // relative to the RenderStateChanges that take place.
            for (int i = 0; i < done.Length; i++)
            {
                done[i] = false;
            }
            numDone = 0;
            base.Start(process, now);
        }
        override public bool Process(SEProcess process, long now)
        {
            int howManyProcessables = process.processables.Count;
            // In this Process derivative, the old entity-by-entity
            // ratio is instead used to determne a display-list-based
            // ratio, so that we split the addressable parts of
            // the display list by ten percent, or 30%, or whatever.
            // Sort of instance LOD in a sense, even though we're
            // not doing model LOD processing.
            int ratioToProcess = (int)(process.ratioToProcess * howManyProcessables);
            for (int j = 0; j < ratioToProcess; j++)
            {
                // done[] is indexed by the cursor. The short-circuit
                // means a slot marked done is not processed again.
                if (done[process.activeProcessable] == false
                    && process.processables[process.activeProcessable].Process(now))
                {
                    done[process.activeProcessable] = true;
                    numDone++;
                }
                process.activeProcessable++;
                // YOU MUST NPW NOT GO OVER BOUNDS
                if (process.activeProcessable >= howManyProcessables)
                    process.activeProcessable = 0;
            }

            if (numDone >= howManyProcessables)
                return true;

            return false;
        }
    }

    /// <summary>
    /// NOT OPTIMIZED - just wrote some simple code to get us up and running, not the best perf but is only
    /// for testing.
    /// </summary>
    ///-----------------------------------------------------------------
    public class SEProcessRandomizer : SEProcessor
    {
        private bool running = false;
        /// <summary>
        /// Seeded from the clock, so the order changes from run to run.
        /// </summary>
        System.Random random = new System.Random((int)DateTime.Now.Ticks);
        List<int> processablesToProcess = new List<int>(32);
        List<int> indicesToDelete = new List<int>(32);
        List<int> chooseList = new List<int>(32);
        
        override public void Start(SEProcess process, long now)
        {
            running = true;
            for (int i = 0; i < process.Processables.Count; i++)
            {
                process.Processables[i].Start(now);
            }
        }
        override public void ProcessableAdded(IProcessable processable)
        {
            if (running)
            {
                processable.Start(SECore.stopwatch.ElapsedMilliseconds);
            }
        }
        override public bool Process(SEProcess process, long now)
        {
            int howManyProcessables = (int)(process.ratioToProcess * process.processables.Count);
            // All three lists are sized together so Add inside the loop does not grow them.
            if (processablesToProcess.Capacity < process.processables.Count)
            {
                int newSize = process.processables.Count + 32;
                // Using Capacity here serves to avoid dyn buffer extension
                processablesToProcess.Capacity = newSize;
                indicesToDelete.Capacity = newSize;
                chooseList.Capacity = newSize;
            }
            processablesToProcess.Clear();
            indicesToDelete.Clear();
            chooseList.Clear();
            // THe benefit here is that if we go, say, 90% or whatever, this will run faster
            // Can be optimized even more
            if (process.ratioToProcess > 0.2)
            {
                for (int i = 0; i < process.processables.Count; i++)
                {
                    chooseList.Add(i);
                }

                // Each draw removes its index, so no child is picked twice in one call.
                for (int i = 0; i < howManyProcessables; i++)
                {
                    int c = random.Next(chooseList.Count);
                    int r = chooseList[c];
                    processablesToProcess.Add(r);
                    chooseList.RemoveAt(c);
                }
            }
            else
            {
                for (int i = 0; i < howManyProcessables; i++)
                {
                    int r = random.Next(process.processables.Count);
                    if (processablesToProcess.Contains(r) == false)
                        processablesToProcess.Add(r);
                    else
                        i--;
                }
            }

            // Now process
            for (int i = 0; i < processablesToProcess.Count; i++)
            {
                if (process.processables[processablesToProcess[i]].Process(now))
                {
                    // The descending sort below fixes the order, so where each index is inserted
                    // has no effect on removal.
                    indicesToDelete.Insert(0, processablesToProcess[i]);
                }
            }
            // If none for deletion, good because no allocations pending
            // and fresh processable addition and removal continues purely.
            if (indicesToDelete.Count > 0)
            {
                // Remove from the highest index down so earlier removals
                // don't shift the indices still to be removed.
                indicesToDelete.Sort((x, y) => y.CompareTo(x));
                foreach (int indexToDelete in indicesToDelete)
                {
                    process.processables.RemoveAt(indexToDelete);
                }

                if (process.processables.Count == 0)
                {
                    running = false;
                    return true;
                }
            }

            return false;
        }
    }
}
