using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace BelbeTro.Pipeline
{
    /// <summary>
    /// A packed sprite sheet: one texture and the source rectangle of every sprite, in input order.
    /// </summary>
    public class SpriteSheetContent
    {
        public Texture2DContent Texture = new Texture2DContent();
        public List<Rectangle> SpriteRectangles = new List<Rectangle>();
    }

    /// <summary>
    /// Packs a list of image files (an XML string[] built with XmlImporter; paths relative to the list file) into
    /// one sheet, left to right in rows. Sprite index = position in the list; a file may be listed more than once.
    /// </summary>
    [ContentProcessor(DisplayName = "Sprite Sheet Processor")]
    public class SpriteSheetProcessor : ContentProcessor<string[], SpriteSheetContent>
    {
        /// <summary>Widest row before a new row starts.</summary>
        public int MaxWidth { get; set; } = 2048;

        /// <summary>Empty pixels around each sprite, so filtering does not bleed neighbours in.</summary>
        public int Padding { get; set; } = 1;

        public override SpriteSheetContent Process(string[] input, ContentProcessorContext context)
        {
            if (input.Length == 0)
                throw new InvalidContentException("the sprite list is empty", context.SourceIdentity);

            string listDir = Path.GetDirectoryName(context.SourceIdentity.SourceFilename);
            var sprites = new List<BitmapContent>();
            foreach (string name in input)
            {
                var reference = new ExternalReference<TextureContent>(Path.GetFullPath(Path.Combine(listDir, name)));
                TextureContent texture = context.BuildAndLoadAsset<TextureContent, TextureContent>(reference, "TextureProcessor");
                texture.ConvertBitmapType(typeof(PixelBitmapContent<Color>));
                sprites.Add(texture.Faces[0][0]);
            }

            var result = new SpriteSheetContent();
            int x = 0, y = 0, rowHeight = 0, width = 0;
            foreach (BitmapContent sprite in sprites)
            {
                int w = sprite.Width + Padding * 2;
                if (x > 0 && x + w > MaxWidth)
                {
                    x = 0;
                    y += rowHeight;
                    rowHeight = 0;
                }
                result.SpriteRectangles.Add(new Rectangle(x + Padding, y + Padding, sprite.Width, sprite.Height));
                x += w;
                width = Math.Max(width, x);
                rowHeight = Math.Max(rowHeight, sprite.Height + Padding * 2);
            }

            var sheet = new PixelBitmapContent<Color>(width, y + rowHeight);
            for (int i = 0; i < sprites.Count; i++)
            {
                BitmapContent sprite = sprites[i];
                BitmapContent.Copy(sprite, new Rectangle(0, 0, sprite.Width, sprite.Height), sheet, result.SpriteRectangles[i]);
            }
            result.Texture.Mipmaps.Add(sheet);
            return result;
        }
    }
}
