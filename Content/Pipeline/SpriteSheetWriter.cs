using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace BelbeTro.Pipeline
{
    /// <summary>
    /// Writes a sprite sheet as the game's DrasaZo.SpriteSheetReader reads it: the texture, then the rectangles.
    /// </summary>
    [ContentTypeWriter]
    public class SpriteSheetWriter : ContentTypeWriter<SpriteSheetContent>
    {
        protected override void Write(ContentWriter output, SpriteSheetContent value)
        {
            output.WriteObject(value.Texture);
            output.WriteObject(value.SpriteRectangles.ToArray());
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "DrasaZo.SpriteSheetReader, BelbeTro";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "DrasaZo.SpriteSheet, BelbeTro";
        }
    }
}
