/*
 * Holds engine-wide static state and helpers, a fixed-capacity object pool, and a base class for
 * float functions over a start-to-end range. SECore takes a pooled SEMessageSender from
 * messagePool, fills in the name, args and listener, and passes it to ProcessHost.Add. The pool's
 * factory, CreateMessageSender, builds every sender up front when the pool is created. SEPool
 * tracks free slots with a first-in, first-out queue of indexes plus an active flag per slot, so
 * Get and Return move indexes instead of allocating. Initialize must run before NextArgArray is
 * read, because until then every argument array is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Diagnostics;

namespace SimpleEngine
{
    public static class SECore
    {
        #region Variables
        public static string GameName = "No Name Game";
        public static string BadNews = null;
        public static int BadNewsState = 0;

        //Graphics Device
        public static GraphicsDevice device;

        public static GraphicsDevice Device
        {
            get { return device; }
            set { device = value; }
        }

        public static class Strings
        {
            public static string Yes = "Yes";
            public static string No = "No";
            public static string Cancel = "Cancel";
            public static string Okay = "OK";
        }
        


        #region Instancing
        public static SEInstancedModel defaultInstancedModel;
        public static QueueInstanceDelegate queueInstanceDelegate;
        #endregion Instancing

        // For Single Proecssor Availability!
        public static ContentManager contentScratch;

        //2 optonal ways for external characters to change the timer/clock
        public static Stopwatch stopwatch;
        public static long clockStopedAt = 0;
        public static long clockLost = 0;
        public static long now;
        public static long lastTime;
        public static int elapsedTime = 0;

        /// <summary>
        /// This is declared before messagePool on purpose. Static fields initialize in text order,
        /// and the pool's name initializer reads ObjectCounter, which locks on this object, so it
        /// must already be set.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// SendMessageDelayed passes each prepared sender to this instance's Add.
        /// </summary>
        public static SEProcess ProcessHost = new SEProcess();

        // Message pooling lets us allocate messages in a queue, remove
        // them from the message queue within seconds,
        // then return and re-use them in a "circular queue",
        // and thus have zero allocations and also allow shallow-copies to
        // the message queue on one thread, and while separately allowing
        // shallow copies to a receiving "child" thread!
        public static SEPool<SEMessageSender> messagePool = new SEPool<SEMessageSender>(1000, CreateMessageSender);

        private static int objectCounter = 0;
        /// <summary>
        /// Reading this property changes state: each read increments under the lock and returns the
        /// new value. The first read returns 1, the next 2, so no two reads share a number.
        /// </summary>
        public static int ObjectCounter {
            get {
                lock (locker)
                {
                    objectCounter++;
                    return objectCounter;
                }
            }
        }

        public static Texture2D texture;

        #endregion Variables

        private static object[][] argsArrays = new object[250][];
        /// <summary>
        /// The index is incremented before the read and reset to 0 once it passes 245. From the
        /// start the reads return arrays 1 to 245, then 0, 1 and so on, a cycle of 246 arrays.
        /// Arrays 246 to 249 are never returned. A caller's array is reused 246 reads later, so it
        /// must not be held longer than that.
        /// </summary>
        public static object[] NextArgArray
        {
            get
            {
                lock (argsArrays)
                {
                    curArgArray++;
                    if (curArgArray > 245) curArgArray = 0;
                    return argsArrays[curArgArray];
                }
            }
        }
        private static int curArgArray = 0;

        /// <summary>
        /// Gives each of the 250 slots a three-element array holding three distinct placeholder
        /// objects. Until this runs, NextArgArray returns null.
        /// </summary>
        public static void Initialize ()
        {
            for (int i = 0; i < argsArrays.Length; i++)
            {
                argsArrays[i] = new object[3];
                argsArrays[i][0] = new object();
                argsArrays[i][1] = new object();
                argsArrays[i][2] = new object();
            }
        }

        public static void ErrorMessage(string message)
        {
        }
        
        #region Reference To Default Instanced Model

        /// <summary>
        /// You may assign your current an instanced model to SECore.DefaultInstancedModel.
        /// </summary>
        public static SEInstancedModel DefaultInstancedModel
        {
            get { return defaultInstancedModel; }
            // The value must be non-null, because GetQueueInstanceDelegate is called on it. That
            // yields a delegate bound to the model's QueueInstanceForDrawing, so
            // queueInstanceDelegate always follows the current default model.
            set
            {
                defaultInstancedModel = value;
                queueInstanceDelegate = defaultInstancedModel.GetQueueInstanceDelegate();
            }
        }
    #endregion Reference To Default Instanced Model

        #region Methods: Send Delayed Message by name, follow name with param object array, or MessagePool.SEMessage.

        public static SEMessageSender CreateMessageSender()
        {
            SEMessageSender sender = new SEMessageSender();
            //Sets myself as a call for my own message data structure.
            sender.message.callData = sender;
            //Sets SEProcess as the listener at index0.
            sender.Listeners.Add(new SEProcess());
            return sender;
        }

        /// <summary>
        /// Creates a new instance of SEMessageSender to throw into processing.
        /// </summary>
        public static void SendMessageDelayed(string name, IMessageReceiver listener)
        {
            // Pooled message sending
            SEMessageSender sender = messagePool.Get();
            sender.message.name = name;
            sender.Listeners[0] = listener;
            ProcessHost.Add(sender);
        }

        /// <summary>
        /// Creates a new instance of SEMessageSender to throw into processing.
        /// </summary>
        public static void SendMessageDelayed(string name, object[] args, IMessageReceiver listener)
        {
            // Pooled message sending
            SEMessageSender sender = messagePool.Get();
            sender.message.name = name;
            sender.message.args = args;
            sender.Listeners[0] = listener;
            ProcessHost.Add(sender);
        }

        public static void SendMessageDelayed(SEMessage message, IMessageReceiver listener)
        {
            // Pooled message sending
            SEMessageSender sender = messagePool.Get();
            // The pooled message's callData, which points back to its sender, is copied onto the
            // caller's message before the swap. The receiver can then still find the sender. The
            // caller's message object becomes the one this sender holds from now on.
            message.callData = sender.message.callData;
            sender.message = message;
            sender.Listeners[0] = listener;
            ProcessHost.Add(sender);
        }

        #endregion Methods: Send Delayed Message by name, follow name with param object array, or MessagePool.SEMessage.

        #region Fit Box In Box Function
        /// <summary>
        /// Scales dimensions to fill one side of frame, keeps the aspect ratio, and centers along
        /// the other side. For example, (200,100) in a 400x400 frame gives multiplier 2 and a
        /// height of 200 &lt; 400, so the result is (0,100,400,200). For (100,200) in a 400x300
        /// frame, the width fit gives a height of 800, which is not below 300. The code then uses
        /// multiplier 1.5, giving (125,0,150,300).
        /// </summary>
        public static Rectangle FitBoxInBox(Point dimensions, Rectangle frame)
        {
            float multiplier = ((float)frame.Width / dimensions.X);
            if (dimensions.Y * multiplier < frame.Height)
            {
                return new Rectangle(frame.X, frame.Y + (int)(frame.Height - dimensions.Y * multiplier) / 2, frame.Width, (int)(dimensions.Y * multiplier));
            }
            else
            {
                multiplier = ((float)frame.Height / dimensions.Y);
                return new Rectangle(frame.X + (int)(frame.Width - dimensions.X * multiplier) / 2, frame.Y, (int)(dimensions.X * multiplier), frame.Height);

            }
        }
        #endregion Fit Box In Box Function
    }



    /// <summary>
    /// Allows for pooling entities of same type, pre-allocating a fixed number of
    /// instances that are handed out and returned for re-use.
    /// </summary>
    public class SEPool<T> : System.Collections.Generic.IEnumerable<T>,System.Collections.IEnumerable, INameable
    {

        /// <summary>
        /// Each time a pooled object is returned to the queue, the index of it is 
        /// used for lookup
        /// </summary>
        public struct Node {
            /// <summary>
            /// Each node's slot index is fixed by Initialize. ReturnNode and SetItemValue use it to
            /// locate the slot.
            /// </summary>
            internal int NodeIndex;
            public T Item;
        }

        /// <summary>
        /// This factory is called once per slot, only in Initialize, to fill the pool.
        /// </summary>
        public delegate T DelegateNew();

        protected DelegateNew funcNew;

        protected string name = "SEPool_" + SECore.ObjectCounter;
        public string Name { get { return name; } set { name = value; } }

        /// <summary>
        /// active marks the slots that are handed out. available holds the free slot indexes in
        /// first-in, first-out order. indexMap maps each item back to its slot so Return(T) can
        /// find it.
        /// </summary>
        Node[] pool;
        bool[] active;
        Queue<int> available;
        protected Dictionary<T,int> indexMap = new Dictionary<T,int>();

        protected SEMessage initializeMessage;

        public SEPool(int capacity, DelegateNew func)
        {
            // A capacity of zero or less leaves pool, active and available unallocated and skips
            // Initialize.
            if (capacity <= 0)
                return;

            pool = new Node[capacity];
            active = new bool[capacity];
            available = new Queue<int>(capacity);
            funcNew = func;
            Initialize();
        }

        protected void Initialize ()
        {
            for (int i=0; i < this.Capacity; i++) {
                pool[i] = new Node();
                pool[i].NodeIndex = i;
                
                // Without a factory, each Item keeps the default value of T.
                if (funcNew != null)
                    pool[i].Item = funcNew();

                active[i] = false;
                available.Enqueue(i);
                // Null items are not entered in indexMap, so those slots can only be freed through
                // ReturnNode. If the factory returns the same item twice, the later slot
                // overwrites the earlier mapping.
                if (pool[i].Item != null)
                    indexMap[pool[i].Item] = i;
            }

            initializeMessage = new SEMessage();
            initializeMessage.name = "Initialize";
            initializeMessage.from = this;
            // The message's callData refers to the message itself. Get sends it to each item that
            // implements IMessageReceiver.
            initializeMessage.callData = initializeMessage;
        }

        /// <summary>
        /// Frees every slot and queues the indexes 0 to n-1 in order. The items themselves are kept
        /// and are not recreated.
        /// </summary>
        public void Clear ()
        {
            available.Clear();
            for (int i=0; i < pool.Length; i++) {
                active[i] = false;
                available.Enqueue(i);
            }
        }

        public Node GetNode ()
        {
            // Node is a struct, so the caller gets a copy. A change to its Item reaches the pool
            // only through SetItemValue.
            int index = available.Dequeue();
            active[index] = true;
            return pool[index];
        }
        /// <summary>
        /// Returns an item of T type, and uses that item to call its "Initialize" method if defined.
        /// </summary>
        public T Get()
        {
            // If every slot is active, Queue.Dequeue throws InvalidOperationException. Slots are
            // handed out in queue order: after construction that is index 0 first, and a returned
            // slot goes to the back.
            int index = available.Dequeue();
            active[index] = true;
            var ret = pool[index].Item;
            // Associated if statement to optionally initialze the 'T' object.
            if (ret is IMessageReceiver)
            {
                ((IMessageReceiver)ret).MessageReceived(initializeMessage);
            }

            return ret;
        }

        public void ReturnNode(Node item)
        {
            if (item.NodeIndex < 0 || item.NodeIndex > pool.Length)
                return;

            // Returning an inactive slot does nothing, so a double return cannot queue the same
            // index twice.
            if (!active[item.NodeIndex])
                return;

            active[item.NodeIndex] = false;
            available.Enqueue(item.NodeIndex);
        }

        public void Return(T item)
        {
            // Items that did not come from this pool are not in indexMap and are ignored.
            if (indexMap.ContainsKey(item))
            {
                int theIndex = indexMap[item];

                if (theIndex < 0 || theIndex > pool.Length)
                    return;

                if (!active[theIndex])
                    return;

                active[theIndex] = false;
                available.Enqueue(theIndex);
            }
        }

        public void SetItemValue(Node item)
        {
            if (item.NodeIndex < 0 || item.NodeIndex > pool.Length)
                return;
            
            // Only the slot's Item is replaced. indexMap is not updated, so Return(T) will not
            // find the new item; free that slot with ReturnNode instead.
            pool[item.NodeIndex].Item = item.Item;
        }

        /// <summary>
        /// Returns the number of available objects in the pool.
        /// </summary>
        public int AvailableCount {
            get {
                return available.Count;
            }
        }

        public int ActiveCount { 
            get {
                // Every slot not in the free queue counts as active. For example, capacity 1000
                // with 990 available gives 10.
                return pool.Length - available.Count;
            }
        }

        public int Capacity {
            get {
                return pool.Length;
            }
        }

        /// <summary>
        /// Copies active items in slot order until the array is full, and returns how many were
        /// copied. For example, with an array of length 5, an arrayIndex of 3 and 4 active items,
        /// it writes positions 3 and 4 and returns 2.
        /// </summary>
        public int CopyTo (T[] array, int arrayIndex)
        {
            int position = arrayIndex;
            foreach (var item in pool) {
                if (active[item.NodeIndex]) {
                    array[position++] = item.Item;
                    if (position == array.Length)
                        return position - arrayIndex;
                }
            }
            return position - arrayIndex;
        }
        #region IEnumerable<T> Members

        /// <summary>
        /// Yields active items in slot order, not the order they were handed out. Because the
        /// iterator is lazy, it reflects Get and Return calls made during the iteration.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < pool.Length; i++) {
                Node node = pool[i];
                if (active[node.NodeIndex]) {
                    yield return node.Item;
                }
            }
        }

        public IEnumerable<Node> ActiveNodes
        {
            get
            {
                for (int i = 0; i < pool.Length; i++)
                {
                    Node node = pool[i];
                    if (active[node.NodeIndex])
                        yield return node;
                }
            }
        }

        /// <summary>
        /// Unlike ActiveNodes, this also yields free slots, whose Item may still hold its last
        /// value.
        /// </summary>
        public IEnumerable<Node> AllNodes
        {
            get
            {
                for (int i = 0; i < pool.Length; i++)
                {
                    Node node = pool[i];
                    yield return node;
                }
            }
        }
        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }

        #region FunctionFloat

    /// <summary>
    /// A subclass maps a completion fraction to a float through Value, using start, end and
    /// difference.
    /// </summary>
    public abstract class SEFunctionFloat
    {
        protected static float defaultStart = 0;
        protected static float defaultEnd = 1;
        protected float start;

        public SEFunctionFloat()
        {
            // The fields are set directly, without Setup, so difference keeps its initializer
            // value of 1. That matches the default range from 0 to 1.
            this.start = SEFunctionFloat.defaultStart;
            this.end = SEFunctionFloat.defaultEnd;
        }

        public abstract float Value (float _percentDone);

        public float Start
        {
            get {
                return start;
            }
            set {
                start = value;
                // Setting Start or End calls Setup, so difference stays end minus start. For
                // example, Start 2 and End 5 give a difference of 3.
                Setup();
            }
        }
        public float End
        {
            get {
                return end;
            }
            set {
                end = value;
                Setup();
            }
        }

        protected float end;
        protected float difference = 1;

        /// <summary>
        /// An override that does not call the base method must update difference itself, because
        /// the Start and End setters rely on this call.
        /// </summary>
        public virtual void Setup()
        {
            difference = end - start;
        }
    }
        #endregion FunctionFloat
}
