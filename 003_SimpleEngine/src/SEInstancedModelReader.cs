using Microsoft.Xna.Framework.Content;

namespace SimpleEngine
{
    /// <summary>
    /// Content reader that builds an SEInstancedModel from its .xnb.
    /// </summary>
    public class SEInstancedModelReader : ContentTypeReader<SEInstancedModel>
    {
        protected override SEInstancedModel Read(ContentReader input, SEInstancedModel existingInstance)
        {
            return new SEInstancedModel(input);
        }
    }
}
