/*
 * Wraps one SEMessage and hands that message to every registered listener each time it is
 * processed, so it can sit as a step inside an SEProcess. The constructors set the message name,
 * and optionally a single argument, and register the first receiver. Start and End only clear or
 * set the terminated flag that Process checks before it dispatches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimpleEngine
{
	public class SEMessageSender : IProcessable, INameable, IMessageReceiver
	{
        protected int type;
        public int Type { get; set; }

		protected string name = "SEMessageSender";
        public string Name
        {
            get { return name; }
            // Renaming the sender also renames the message it sends, so listeners that match on
            // the message name see the new name.
            set { name = value; message.name = value; }
        }

		// This is a collection of other IProcessables we want
		// to propagate the message to.
		protected List<IMessageReceiver> listeners = new List<IMessageReceiver>();
        public List<IMessageReceiver> Listeners
        {
            get { return listeners; }
            set { listeners = value; }
        }


        protected bool terminated = false;
		public SEMessage message = new SEMessage();

		public SEMessageSender() { }
		public SEMessageSender(IMessageReceiver _receiver, string messageName)
		{
			message.name = messageName;
			if (!listeners.Contains(_receiver))
				listeners.Add(_receiver);
		}
		public SEMessageSender(IMessageReceiver _receiver, string messageName, object arg)
		{
			message.name = messageName;
			message.args = new object[]{ arg };
			if (!listeners.Contains(_receiver))
				listeners.Add(_receiver);
		}

        public virtual void Start()
        {
            terminated = false;
        }
        public virtual void Start(long now)
        {
            terminated = false;
        }
		public virtual void End()
		{
			terminated = true;
		}
        public virtual bool Process()
        {
            return Process(0L);
        }
        /// <summary>
        /// Returns true after one dispatch, so SEProcessSequencer moves to its next step after a
        /// single tick. Once End has run, it returns true without sending anything.
        /// </summary>
        public virtual bool Process(long now)
		{
			if (terminated)
                return true;

			if (listeners.Count > 0)
				foreach (IMessageReceiver listener in listeners)
					listener.MessageReceived(message);

			return true;
		}

        //-------------------------------------------------------------------
        // Not really needed for this object since
        // any system messages sent to a MessageSender
        // are ignored / 'handled'.
        //-------------------------------------------------------------------
        public void MessageReceived(SEMessage message)
        {
            // Every incoming message is ignored, and the Initialize case does nothing either.
            switch(message.name)
            {
                case "Initialize":
                break;
            }
        }

        public SEMessage Message
        {
            get { return message; }
            set { message = value; }
        }
    }
}
