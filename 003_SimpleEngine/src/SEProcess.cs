using System;
using System.Collections.Generic;
using System.Linq;

namespace SimpleEngine
{
    //-----------------------------------------------------------------
    /// <summary>
    /// Processables are objects that consume time.
    /// A process is scheduled using the Processor interface and it
    /// contains a list of Processables. Processes are also Processables
    /// because to a process a process appears to be an entity that takes
    /// a certain amount of time. A process scheduler will 'see' a process
    /// entity and include it in its schedule which includes the concept
    /// of a time slice, that is, a subset of the total time (100%, or 1.0f)
    /// to be allotted to a given Processable.
    /// See Processor interface for how Processables are processed
    /// in context of a schedule (actually, more like a pattern)
    /// that is, synchronously, sequentially, or randomly.
    /// 
    /// Processables can also act like a call like setting a
    /// member variable to a value, for example, 'LookingLeft = true'.
    /// They can send messages like 'currentTargetIsOutsideArea' to
    /// Singletons like an AreaController that handles all area logic
    /// or even change 'processing subscription memberships' in the form
    /// 'Treeprocess.attributes[2].addSubscriber(120)'
    /// or 'Treeprocess.attributes[2].dropSubscriber(45)'
    /// where 2=attribute id for color and 120 and 45 are the
    /// id's of Processables that are subscribing to that
    /// process attribute.
    ///
    /// Another type of process is a call that causes object
    /// creation in the current or another scene. In some cases
    /// object creation could be done incrementally as a process
    /// distrbiuted between regular game events such as creating
    /// the nodes of a tree or creating the waypoints in a path
    /// or any other situation where there is a pattern with multiple
    /// items or steps.
    /// </summary>
    public class SEProcess : IProcessable, INameable, IMessageReceiver
    {
        /// <summary>
        /// Unused; the Type auto-property below has its own backing field.
        /// </summary>
        protected int type;
        public int Type { get; set; }

        /// <summary>
        /// SECore.ObjectCounter is read when the field initializer runs, so each instance gets a
        /// name with the counter value at construction.
        /// </summary>
        protected string name = "SEProcess_" + SECore.ObjectCounter;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        // terminated indicates a process has reached the end of its
        // process definition and is ready for deletion.
        // A process could also be terminated by a timer so that
        // it is terminated in spite of not reaching the end of its process.
        protected bool terminated = false;
        public bool Terminated { get{return terminated;} }

        /// <summary>
        /// When true, End() also ends every child processable. When false, children keep their own
        /// state after the parent ends.
        /// </summary>
        public bool EndAllWhenInterrupted
        {
            get { return endAllWhenInterrupted; }
            set { endAllWhenInterrupted = value; }
        }
        protected bool endAllWhenInterrupted = true;
 
        protected List<IMessageReceiver> listeners = new List<IMessageReceiver>();
        public List<IMessageReceiver> Listeners
        {
            get { return listeners; }
            set { listeners = value; }
        }

        /// <summary>
        /// Shared by all processes. It holds at most 50 entries, so CopyTo throws ArgumentException
        /// if one process has more than 50 listeners.
        /// </summary>
        protected static IMessageReceiver[] listenersBuffer = new IMessageReceiver[50];
        // Depth of SendMessage calls currently dispatching from listenersBuffer.
        protected static int sendDepth = 0;

        protected virtual void SendMessage(string messageName)
        {
            SendMessage(messageName, null);
        }
        /// <summary>
        /// The message is a struct built fresh for each call. A non-null arg goes into a reused
        /// array from SECore.NextArgArray, not a new one, so receivers should not keep msg.args
        /// past the call.
        /// </summary>
        protected virtual void SendMessage(string messageName, object arg1)
        {
            SEMessage msg = default(SEMessage);
            msg.name = messageName;
            msg.from = this;
            if (arg1 != null)
            {
                object[] args = SECore.NextArgArray;
                args[0] = arg1;
                msg.args = args;
            }

            if (listeners.Count > 0)
            {
                // The below does the same for N lines of code but it
                // should generate no halt-and-collect because we do
                // not create List<> new whatever for every single call,
                // taking advantage instead of the .net Common Lang capabilities
                int count = listeners.Count;
                IMessageReceiver[] buffer = sendDepth == 0 ? listenersBuffer : new IMessageReceiver[count];
                listeners.CopyTo(buffer);
                sendDepth++;
                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        buffer[i].MessageReceived(msg);
                    }
                }
                finally
                {
                    sendDepth--;
                }
            }
        }

        protected string doneMessage = "Done";
        public virtual string DoneMessage
        {
            get { return doneMessage; }
            set { doneMessage = value; }
        }
        protected long startTime = 0L;

        protected internal List<IProcessable> processables = new List<IProcessable>();
        public List<IProcessable> Processables
        {
            set { processables = value; }
            get { return processables; }
        }
        protected Dictionary<string, int> labels = new Dictionary<string, int>();
        /// <summary>
        /// Unknown label names are ignored and the active index stays as it is. Labels only exist
        /// after CalculateDefaultLabels has run.
        /// </summary>
        public void GotoProcessable(string name)
        {
            int ai;
            if (labels.TryGetValue(name, out ai))
            {
                activeProcessable = ai;
            }
        }

        /// <summary>
        /// Index into processables. The sequencer treats it as the current step and the
        /// synchronizers use it as a round-robin cursor.
        /// </summary>
        protected internal int activeProcessable = 0;

        /// <summary>
        /// A process runs its children in sequence unless another SEProcessor is assigned, and that
        /// must happen before Start().
        /// </summary>
        protected SEProcessor processor = new SEProcessSequencer();
        public SEProcessor Processor
        {
            get { return processor; }
            set { processor = value; }
        }

        // ratioToProcess -> how much of an update a processables
        // gets storage is here because not all processes honour it
        // specially by the processes; we need the data to pass it
        // on to the processables in some way so that they can adjust
        // the delta time they use in the case they have the information.
        // This information can only be 'trusted' as it is valued en
        // a process-by-process definition.
        protected internal float ratioToProcess = 1.0f;
        public float RatioToProcess
        {
            set { ratioToProcess = value; }
            get { return ratioToProcess; }
        }

        // For now, we won't support Add(List<IProcessable>)
        // We'll see that when we get there.
        public void Add(IProcessable processable)
        {
            if(processable.Listeners.Contains(this) == false)
            {
                processable.Listeners.Add(this);
            }

            if (processables.Contains(processable) == false)
            {
                processables.Add(processable);
                processor.ProcessableAdded(processable);
            }
        }
        /// <summary>
        /// The now argument is not used; this behaves exactly like Add(processable).
        /// </summary>
        public void Add(IProcessable processable, long now)
        {
            if (processable.Listeners.Contains(this) == false)
            {
                processable.Listeners.Add(this);
            }

            if (processables.Contains(processable) == false)
            {
                processables.Add(processable);
                processor.ProcessableAdded(processable);
            }
        }
        protected internal List<IProcessable> processablesForDeletion = new List<IProcessable>();
        /// <summary>
        /// Removal is deferred. The child is ended at once but stays in processables until the next
        /// FlushRemovalQueue at the start of Process. A duplicate request is ignored and End() is
        /// not called again.
        /// </summary>
        public void Remove(IProcessable processable)
        {
            // We'll clean up the listener lists before process() when
            // it's safe to iterate the MessageReceiver list.
            if (processablesForDeletion.Contains(processable) == false)
            {
                processablesForDeletion.Add(processable);
                processable.End();
            }
        }


        // Defaults to the index of all processables
        public virtual void CalculateDefaultLabels()
        {
            labels.Clear();
            int i = 0;
            int j;
            foreach(IProcessable processable in processables)
            {
                // Now, labels are always unique, so if the label
                // list already contains the name, we'll just move on
                // quietly. I think this is ok for most cases.
                if (labels.TryGetValue(processable.Name, out j) == false)
                {
                    labels.Add(processable.Name, i);
                }
                i++;
            }
        }

        /// <summary>
        /// Resets termination and the done flag before delegating, so a finished process can be
        /// restarted.
        /// </summary>
        public virtual void Start()
        {
            terminated = false;
            doneMessageSent = false;
            Start(SECore.stopwatch.ElapsedMilliseconds);
        }
        public virtual void Start(long now)
        {
            terminated = false;
            doneMessageSent = false;
            // The parameterless Process() measures elapsed time from this value, while
            // Process(long) passes now through unchanged.
            startTime = now;
            processor.Start(this, now);
        }
        protected bool doneMessageSent = false;
        public virtual void End()
        {
            // Marks the process terminated before notifying listeners, so a listener that checks
            // Terminated during the "Terminated" message sees true.
            terminated = true;
            SendMessage("Terminated");
            if (endAllWhenInterrupted == true)
            {
                int i;
                for (i = 0; i < processables.Count; i++)
                {
                    processables[i].End();
                }
            }
        }
        /// <summary>
        /// Note the clock argument differs between overloads: this one passes time since Start, the
        /// other passes the caller's absolute time.
        /// </summary>
        public virtual bool Process()
        {
            bool _completed = false;
            // Return true if terminated since nothing to process
            // any more as far as we can see
            if (terminated)
            {
                return true;
            }

            // Pending removals are applied here, before the processor walks the list, so the list
            // does not change under the processor's own loop.
            FlushRemovalQueue();

            _completed = processor.Process(this, SECore.stopwatch.ElapsedMilliseconds - startTime);
            // doneMessageSent limits the done message to once per Start, even if Process keeps
            // returning true.
            if (_completed && !doneMessageSent)
            {
                doneMessageSent = true;
                SendMessage(doneMessage);
            }

            return _completed;
        }
        public virtual bool Process(long now)
        {
            bool _completed = false;
            // Return true if terminated since nothing to process
            // any more as far as we can see
            if (terminated)
            {
                return true;
            }

            FlushRemovalQueue();

            _completed = processor.Process(this, now);
            if (_completed && !doneMessageSent)
            {
                doneMessageSent = true;
                SendMessage(doneMessage);
            }
            return _completed;
        }

        public void MessageReceived(SEMessage message)
        {
            switch (message.name)
            {
                case "Goto":
                    // A "Goto" message must carry the label name as a string in args[0]. A missing
                    // or non-string arg throws.
                    GotoProcessable((string)message.args[0]);
                    break;
            }
        }

        /// <summary>
        /// Clears the list of pending removals even for entries that were no longer in
        /// processables.
        /// </summary>
        public void FlushRemovalQueue()
        {
            foreach (IProcessable processable in processablesForDeletion)
            {
                if (processable != null)
                {
                    if (processable.Listeners.Contains(this))
                    {
                        processable.Listeners.Remove(this);
                    }
                    int index = processables.IndexOf(processable);
                    if (index >= 0)
                    {
                        processables.RemoveAt(index);
                        if (index < activeProcessable)
                        {
                            activeProcessable--;
                        }
                        foreach (string key in labels.Keys.ToList())
                        {
                            if (labels[key] == index)
                            {
                                labels.Remove(key);
                            }
                            else if (labels[key] > index)
                            {
                                labels[key] = labels[key] - 1;
                            }
                        }
                    }
                }
            }
            processablesForDeletion.Clear();
        }
    }
}
