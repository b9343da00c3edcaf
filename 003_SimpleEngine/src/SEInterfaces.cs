using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SimpleEngine
{
    public interface INameable
    {
        string Name { get; set; }
    }

    public interface IMessageReceiver
    {
        void MessageReceived(SEMessage message);
    }

    /// <summary>
    /// A message is a struct: senders fill in a default(SEMessage) and hand copies to each listener.
    /// </summary>
    public struct SEMessage
    {
        public string name;
        public INameable from;
        public object[] args;
        public object callData;
        public Vector3 position;
    }

    /// <summary>
    /// Something that consumes time: Process returns true once it is finished.
    /// </summary>
    public interface IProcessable : INameable
    {
        int Type { get; }
        List<IMessageReceiver> Listeners { get; }
        void Start(long now);
        bool Process(long now);
        void End();
    }

    public delegate void SEDelegate(object arg);
    public delegate void SEDelegateNoArgs();
    public delegate bool SEProcessDelegate(long now);
    public delegate void QueueInstanceDelegate(Vector4 instanceData, Vector4 instanceData2);

    public struct SEColorBytes
    {
        public uint A, R, G, B;
    }

    public enum SEInstancingTechnique
    {
        HardwareInstancing,
        NoInstancingOrStateBatching
    }

    public enum SEWidgetOrientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Type bits of processables; a synchronizer's TypeMask selects by them.
    /// </summary>
    public static class SEProcessType
    {
        public const int Destroy = 2;
        public const int Asynchronous = 4;
        public const int Series = 8;
        public const int Progressor = 16;
        public const int AUDIO = 32;
    }

    public interface ITranslatable
    {
        Vector3 Position { get; set; }
    }

    public interface IFadable
    {
        int Alpha { get; set; }
    }

    public interface ISizable
    {
        Rectangle Extent { get; set; }
    }

    public interface ICropable
    {
        Rectangle SourceRectangle { get; set; }
    }

    public interface IUpdatable
    {
        void Update(float value);
    }

    public interface IFaceable
    {
        void SetFace(Vector3 face);
    }

    public interface IInteractable
    {
    }
}
