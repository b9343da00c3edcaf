/*
 * Base for timed processes that report to listeners. Start clears the terminated flag and the
 * elapsed time; Process returns true once terminated and otherwise adds SECore.elapsedTime to
 * totalElapsedTime; End terminates and sends the done message at most once per Start. Each
 * SendMessage overload builds an SEMessage carrying this object and callData and delivers it to
 * every listener from a copy of the list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SimpleEngine
{
	public class SEProcessable : IProcessable, INameable, IMessageReceiver
	{
		protected string name = "";
		protected int type;
		protected bool terminated;
		protected List<IMessageReceiver> listeners = new List<IMessageReceiver>();
		protected object callData;
		protected string doneMessage = "Done";
		
		protected long startTime;
		public int totalElapsedTime;
		/// <summary>
		/// Guards End so repeated calls send doneMessage only once, until Start clears it again.
		/// </summary>
		protected bool doneMessageSent = false;
		
		public int Type{ get; set; }
		public virtual  string Name
		{
			get { return name; }
			set { name = value; }
		}
		
		public virtual List<IMessageReceiver> Listeners {
			get { return listeners; }
			set { listeners = value; }
		}
		public virtual object CallData{
			get {return callData;}
			set {callData = value;}
		}
		
		
		public SEProcessable ():base()
		{
			// The default name is a fixed prefix plus SECore.ObjectCounter.
			Name = "SEProcessable" + SECore.ObjectCounter;
		}
		
		public virtual void Start()
		{
			// The parameterless overloads take the current time from the shared SECore.stopwatch,
			// in milliseconds.
			Start(SECore.stopwatch.ElapsedMilliseconds);
		}
		
		public virtual void Start(long now)
		{
			terminated = false;
			doneMessageSent = false;
			startTime = now;
			totalElapsedTime = 0;
		}
		
		public virtual void End()
		{
			terminated = true;
			if (!doneMessageSent)
			{
				doneMessageSent = true;
				SendMessage (doneMessage);
			}
		}
		
		public virtual bool Process()
		{
			return Process(SECore.stopwatch.ElapsedMilliseconds);
		}
		
		public virtual bool Process(long now)
		{
			// Returning true is the completion signal; a terminated process stops accumulating
			// time.
			if (terminated)
				return true;
			
			// Time grows by the engine's per-frame SECore.elapsedTime, not by now − startTime.
			totalElapsedTime += SECore.elapsedTime;
			
			return false;
		}
		
		public virtual void MessageReceived(SEMessage message){
		}
		
		protected virtual void SendMessage(string messageName)
		{
			// Passes the SECore.NextArgArray array on without filling any slot.
			SendMessage(messageName,SECore.NextArgArray);
		}
		
		protected virtual void SendMessage(string messageName, Vector3 pos) 
		{
			SEMessage sem = new SEMessage();
			sem.name = messageName;
			sem.from = this;
			sem.position = pos;
			sem.callData = callData;
			
			object[] currArgs = SECore.NextArgArray;
			currArgs[0] = pos;
			if(listeners.Count > 0)
			{
				IMessageReceiver[] buffer = listeners.ToArray();
				// The loop runs over the copy, so a listener added during dispatch waits for the next send.
				for(int i = 0; i < buffer.Length;i++)
				{
					buffer[i].MessageReceived(sem);
				}
			}
		}
		protected virtual void SendMessage(string messageName, object arg1) 
		{
			// The one-, two- and three-argument overloads fill slots 0 to 2 of the
			// SECore.NextArgArray array in order and send it as the message's args.
			object[] currArgs = SECore.NextArgArray;
			currArgs[0] = arg1;
			
			SendMessage(messageName,currArgs);
		}
		protected virtual void SendMessage(string messageName, object arg1, object arg2)
		{
			object[] currArgs = SECore.NextArgArray;
			currArgs[0] = arg1;
			currArgs[1] = arg2;
			
			SendMessage(messageName,currArgs);
		}
		protected virtual void SendMessage(string messageName, object arg1, object arg2, object arg3)
		{
			object[] currArgs = SECore.NextArgArray;
			currArgs[0] = arg1;
			currArgs[1] = arg2;
			currArgs[2] = arg3;
			SendMessage(messageName,currArgs);
		}
		
		protected virtual void SendMessage(string messageName, object[] args){
			SEMessage sem= new SEMessage();
			sem.name = messageName;
			sem.from = this;
			sem.args = args;
			sem.callData = callData;
			
			if(listeners.Count > 0)
			{
				// Copying first also lets a listener remove itself from Listeners during delivery
				// without disturbing the loop.
				IMessageReceiver[] buffer = listeners.ToArray();
				for(int i = 0; i < buffer.Length;i++)
				{
					buffer[i].MessageReceived(sem);
				}
			}
		}
		
		public virtual string DoneMessage {
			get { return doneMessage; }
			set { doneMessage = value; }
		}
	}
}
