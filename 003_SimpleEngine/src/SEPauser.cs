using System;
using System.Collections.Generic;
using System.Linq;

namespace SimpleEngine
{
    /// <summary>
    /// Finishes on one of three conditions, checked in this order: an ended state, which a matching
    /// message can cause; the Until delegate; or duration elapsed.
    /// </summary>
    public class SEPauser : SEProcessable
    {
        // 1. We want to be able to pause until a certain message is received
        // OR -2- a random amount of time (to be specified by the Pauser url or duration) OR
        // -3- we simply want to pause for a certain amount of time.
        // The code to do this check will end up messy and ugly, but for now we'll retrofit IMessageReceiver 
        // onto SEProcessable (interim standard) and then make sure any and all messages received are accessible.

        // START *****************************************
        // Multiple possible pause terminations
        public SEMessage terminationMessage = default(SEMessage);
        /// <summary>
        /// 1. specified-time termination, otherwise
        /// Pauser.duration = 100 hours (360e6 milliseconds)
        /// 2. simple message termination, or, compound
        /// termination of any and all parameters defiend
        /// in the termination message.
        /// </summary>
        public int duration = 1000 * 60 * 60 * 100;
        public Dictionary<string, SEMessage> messagesReceived = new Dictionary<string, SEMessage>();

        public SEPauser()
        {
            this.terminationMessage.name = null;
            this.terminationMessage.from = null;
            this.terminationMessage.callData = null;
            this.terminationMessage.args = null;
        }
        public SEPauser(int _duration)
        {
            this.duration = _duration;
            this.terminationMessage.name = null;
            this.terminationMessage.from = null;
            this.terminationMessage.callData = null;
            this.terminationMessage.args = null;
        }
        public SEPauser(string _messageName)
        {
            this.terminationMessage.name = _messageName;
            this.terminationMessage.from = null;
            this.terminationMessage.callData = null;
            this.terminationMessage.args = null;
        }
        public SEPauser(IProcessable sender, string _messageName)
        {
            this.terminationMessage.name = _messageName;
            this.terminationMessage.from = sender;
            this.terminationMessage.callData = null;
            this.terminationMessage.args = null;
        }
        public SEPauser(IProcessable sender, string _messageName, object[] args)
        {
            this.terminationMessage.name = _messageName;
            this.terminationMessage.from = sender;
            this.terminationMessage.callData = null;
            this.terminationMessage.args = args;
        }

        /// <summary>
        /// Clears messages kept from a previous run so old messages cannot influence this one.
        /// </summary>
        override public void Start(long now)
        {
            base.Start(now);
            messagesReceived.Clear();

            // we take it as 'if you specify the from, that's a must'
            // but, since terminationMessage is default(SEMessage), then
            // for all other fields there is no needed check or match
            if (terminationMessage.from != null)
            {
                IProcessable processable = (terminationMessage.from as IProcessable);
                if (processable != null && processable.Listeners.Contains(this) == false)
                    processable.Listeners.Add(this);
            }
        }

        /// <summary>
        /// Unsubscribes from the sender so a finished pauser no longer receives its messages.
        /// </summary>
        public override void End()
        {
            base.End();

            if (terminationMessage.from != null)
            {
                IProcessable processable = (terminationMessage.from as IProcessable);
                if (processable != null && processable.Listeners.Contains(this) == true)
                    processable.Listeners.Remove(this);
            }
        }


        public SEProcessDelegate Until;
        public override bool Process(long now)
        {
            base.Process(now);

            // Useful when using interval-less main processing cycle, that is,
            // when a game calls a singleton Starter.Start() and this cycles
            // the top level processes forever.
            if (terminated)
            {
                End();
                return true;
            }

            // When NOT listening for a specific message but using
            // a delegate to sort out when to terminate (by returning
            // true from the delegate method), we use this.
            if (Until != null)
                return Until(now);

            // Time-elapsed termination
            if (totalElapsedTime >= duration)
            {
                return true;
            }

            return false;
        }

        override public void MessageReceived(SEMessage message)
        {
            base.MessageReceived(message);

            // Keep track of any message that is even peripherally related
            // to this pauser, the default case.
            if (messagesReceived.ContainsKey(message.name) == false)
            {
                // Only the first message of each name is kept for the run.
                messagesReceived.Add(message.name, message);
            }

            // Keep the single termination message count and expected match
            int _terminateParamCount = 0;
            int _terminateMatchCount = 0;
            if (terminationMessage.name != null)
            {
                _terminateParamCount++;
            }

            if (terminationMessage.from != null)
            {
                _terminateParamCount++;
            }

            if (terminationMessage.args != null)
            {
                _terminateParamCount++;
            }

            if (terminationMessage.callData != null)
            {
                _terminateParamCount++;
            }

            if (_terminateParamCount > 0)
            {
                if (terminationMessage.name != null && terminationMessage.name == message.name)
                {
                    _terminateMatchCount++;
                }

                if (terminationMessage.from != null && terminationMessage.from == message.from)
                {
                    _terminateMatchCount++;
                }

                // Args match when every expected arg is a string equal to the message arg at the
                // same position. Extra message args are ignored, and a non-string expected arg
                // never matches.
                if (terminationMessage.args != null && message.args != null)
                {
                    _terminateMatchCount++;
                    for (int i = 0; i < terminationMessage.args.Length; i++)
                    {
                        if (i >= message.args.Length)
                        {
                            _terminateMatchCount--;
                            break;
                        }
                        string s1 = terminationMessage.args[i] as string;
                        string s2 = message.args[i] as string;
                        if (s1 == null || s2 == null)
                        {
                            _terminateMatchCount--;
                            break;
                        }
                        else
                        {
                            if (!s1.Equals(s2))
                            {
                                _terminateMatchCount--;
                                break;
                            }
                        }
                    }
                }

                if (terminationMessage.callData != null && terminationMessage.callData == message.callData)
                {
                    _terminateMatchCount++;
                }

                if (_terminateMatchCount == _terminateParamCount)
                {
                    // Only flags the pauser; the next Process call sees the flag, calls End() and
                    // returns true.
                    terminated = true;
                }
            }
        }
        // END *********************************
    }
}
