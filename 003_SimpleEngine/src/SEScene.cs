/*
 * Holds a scene's objects in an ordered list and passes reload and render calls to each of them in
 * insertion order, while NullMessageReceiver accepts every message and does nothing with it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;


namespace SimpleEngine
{
    public class SEScene
    {

        public SEObject activeObject;
        public List<SEObject> WorldObjects = new List<SEObject>();
        protected GraphicsDevice device;
        
        public void AddObject(SEObject newObject)
        {
            WorldObjects.Add(newObject);
        }

        public void RemoveObject(SEObject oldObject)
        {
            WorldObjects.Remove(oldObject);
        }

        public SEScene()
        {
            // The device is copied from SECore.Device when the scene is built, so SECore must
            // already have a device by then; later device changes reach the scene only through the
            // Device setter.
            device = SECore.Device;
        }
        
        public GraphicsDevice Device
        {
            get
            {
                return device;
            }
            set
            {
                device = value;
            }
        }

        public void ReloadResources()
        {
            foreach (SEObject o in WorldObjects)
            {
                o.ReloadResources();
            }
        }

        public void Render()
        {
            // Count is read again on each pass, so an object added during Render is drawn in the
            // same pass.
            for (int i = 0; i < WorldObjects.Count; i++)
            {
                WorldObjects[i].Render();
            }
        }



        
    }

    public class NullMessageReceiver : IMessageReceiver
    {

        

        #region IMessageReceiver Members

        public void MessageReceived(SEMessage message)
        {
            
        }

        #endregion
    }
}
