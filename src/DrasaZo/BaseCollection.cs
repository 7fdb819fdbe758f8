using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DrasaZo
{
    /// <summary>
    /// This mouthful of a class handles drawing all 3D objects.
    /// 
    /// ! WARNING ! - objects and collections all share parts of the effect and world matrix system.  If a collection is already
    /// being drawn, do not use objects of a different collection type until the first collection has finished.
    /// </summary>
    public class BaseCollection
    {
        /// <summary>
        /// Live objects occupy slots 0..count-1; dead ones are swapped past count so their
        /// instances stay allocated for reuse by New.
        /// </summary>
        public BaseObject[] objects;
        public int count;
        public int maxObjects;
        protected string textureName;
        protected VertexBuffer vb;      //allows the efficent sending of this objects geometry to the GPU in one drawcall
        protected GraphicsDevice device;
        protected Effect effect;        //stores all the parameters for our shader, this one is a global to be shared between all objects.
        protected EffectParameter worldParam;         //The result matrix passed to the GPU that is different for every instance of this object.
        protected EffectParameter diffuseTexParam;    //Texture resource shared by all instances.
        protected EffectParameter texWidthParam;      //normalised Width of a singe frame.
        protected EffectParameter viewProjParam;
        public Texture2D texture;
        protected float textureWidth;
        protected Random rand;
        protected int texWX;
        protected int texWY;
        protected int frameCount;
        private Vector2[,] texOff;
        private VertexBuffer[] vba;
        public VertexBuffer vbb;
        protected string effectName;
        protected VertexDeclaration decl = null;                //vertex declation, describes the structure of our vertex.
        protected VertexPositionColorTexture[] vpc = null;      //The vertex structure, describes position colour and texture coordinates
        protected bool clearInactive = true;
        public bool ProcessInactive = false;
        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="device">The device to use for rendering.</param>
        /// <param name="textureName">The name of the guff.</param>
        /// <param name="maxObjects">The maximumum amount of instances of this objectI may need to draw.</param>
        public BaseCollection(GraphicsDevice device,string textureName,int maxObjects, int texWX, int texWY, int frameCount, string effectName,CollectionManager colMan)
        {
            this.effectName = effectName;
            this.frameCount = frameCount;
            this.texWX = texWX;
            this.texWY = texWY;
            count = 0;
            this.maxObjects = maxObjects;
            this.textureName = textureName;
            SetDevice(device);
            rand = new Random();
            objects = new BaseObject[maxObjects];
        }
        /// <summary>
        /// Reuses the slot at count rather than allocating, so a subclass that wants a new instance
        /// must place it in objects[count] before calling this. When the pool is full nothing is
        /// added, but ObjectArraySizeChanged still runs.
        /// </summary>
        public virtual void New(float x,float y, float z,bool fullReset)
        {
            if (count < maxObjects)
            {
                // A null slot is still counted, so callers that later index objects[a] will fail
                // unless the slot was filled first.
                if (objects[count] != null)
                    objects[count].Reset(x, y, z,fullReset,(float) rand.NextDouble());
                count++;
            }
            ObjectArraySizeChanged();
        }
        public virtual void Update(float deltaTime)
        {
            // A frame step of half a second or more is skipped entirely, so a long stall does not
            // move objects in one large jump.
            if (count > 0 && deltaTime<0.5f)
            {
                // Clamps count back into the array bounds before indexing.
                if (count > maxObjects) count = maxObjects;
                for (int a = 0; a < count; a++)
                {
                    if (ProcessInactive || objects[a].active)
                    {
                        // The slot index is passed so an object can know its own position in the
                        // pool.
                        objects[a].Update(deltaTime, 0.75f, a);
                    }
                }
                if (clearInactive)
                {
                    ClearInactiveObjects();
                }
            }
        }

        /// <summary>
        /// Order is not preserved: an index held by a caller may point to a different object after
        /// this runs.
        /// </summary>
        public void ClearInactiveObjects()
        {
            // Clear any inactive objects by filling the dead position with the
            // last live position, and decrementing the objects count
            bool found = false;
            for (int i = 0; i < count; i++)
            {
                if (!objects[i].active)
                {
                    // Swapping instead of copying keeps the dead instance in the array past count,
                    // so New can reuse it later.
                    count--;
                    BaseObject o = objects[i];
                    objects[i] = objects[count];
                    objects[count] = o;
                    found = true;
                    // The slot just filled from the end has not been checked yet, so the same
                    // index is tested again. For example, with count 3 and slots 0 and 2 both
                    // dead, slot 0 takes slot 2, is tested again, takes slot 1, and count ends at
                    // 1.
                    i--;
                }
            }
            if (found)
                ObjectArraySizeChanged();
        }

        public virtual void ObjectArraySizeChanged()
        {

        }

        /// <summary>
        /// kill all livings
        /// </summary>
        public virtual void Reset()
        {
            for (int a = 0; a < count; a++)
            {
                objects[a].active = false;
            }
            count = 0;
            ObjectArraySizeChanged();
        }
        /// <summary>
        /// check all the living objects against a hit size.  -1 if no collision.
        /// </summary>
        public int IsHit(float hitX, float hitY,float hitSizeX, float hitSizeY, int exclude)
        {
            Int32 ret = -1;
            // Scans from the newest object down and returns the first hit found.
            for (int a = count - 1; a >= 0 ; a--)
            {
                if (objects[a].active && a != exclude)
                    if (objects[a].IsHit(hitX, hitY, hitSizeX, hitSizeY))
                    {
                        ret = a;
                        // Setting the loop variable to 0 ends the loop after this pass, so the
                        // highest matching index wins.
                        a = 0;
                    }
            }
            return ret;
        }
        /// <summary>
        /// check all the living objects against a hit size.  -1 if no collision.
        /// </summary>
        public int IsHit(float hitX, float hitY, float hitSize, int exclude)
        {
            Int32 ret = -1;
            for (int a = count - 1; a >= 0; a--)
            {
                if (objects[a].active && a != exclude)
                    if (objects[a].IsHit(hitX, hitY, hitSize, hitSize))
                    {
                        ret = a;
                        a = 0;
                    }
            }
            return ret;
        }
        /// <summary>
        /// draw active objects
        /// </summary>
        /// <param name="viewProj"></param>
        public virtual void Draw(Matrix viewProj)
        {

            diffuseTexParam.SetValue(texture);

            viewProjParam.SetValue(viewProj);
            device.SetVertexBuffer(vbb);
            EffectPass pass = effect.CurrentTechnique.Passes[0];

            for (int a = 0; a < count; a++)
            {
                if (objects[a].active && objects[a].IsVisible)
                {
                    worldParam.SetValue(objects[a].worldMatrix);
                    pass.Apply();
                    // Each quad is 4 vertices, drawn as a strip of two triangles, and frames are
                    // laid out by subtype first. For example, with frameCount 4, subType 2 and
                    // frame 1, the offset is (2*4+1)*4 = 36.
                    device.DrawPrimitives(PrimitiveType.TriangleStrip, (objects[a].subType* frameCount + objects[a].frame)* 4, 2);
                }
            }
        }

        public void SetObject(BaseObject obj, int index)
        {
            objects[index] = obj;
        }

        public void SetDevice(GraphicsDevice device)
        {
            this.device = device;
        }



        /// <summary>
        /// load the effect and texture.  You need to overload this for every object.
        /// </summary>
        /// <param name="content"></param>
        public virtual void LoadContent(ContentManager content)
        {

            // Textures are loaded from textureName + "\Select". A missing texture is ignored and
            // leaves texture null.
            if (textureName != "")
            {
                try
                {
                    texture = content.Load<Texture2D>(textureName + "\\Select");
                }
                catch (Exception)
                {

                }

            }
            effect = content.Load<Effect>("content\\Shaders\\" + effectName);

            worldParam = effect.Parameters["World"];
            diffuseTexParam = effect.Parameters["diffuseTexture"];
            texWidthParam = effect.Parameters["TextureWidth"];
            viewProjParam = effect.Parameters["ViewProj"];
            effect.CurrentTechnique = effect.Techniques[0];

        }

        /// <summary>
        /// find an object closest to the x and y
        /// </summary>
        /// <param name="x">Search X position</param>
        /// <param name="y">Search Y position</param>
        /// <param name="ignore">Specific object to ignore.</param>
        public virtual int FindClosest(float x, float y,BaseObject ignore)
        {
            int ret = -1;   //closest object index.
            // Start value for the search; any squared distance below it can be picked. An object
            // whose squared distance is at or above it is never returned.
            float obRange = 100000000;
            float xdist, ydist, range;
            for (int a = 0; a < count; a++)
            {
                if ((ignore == null || objects[a] != ignore) && objects[a].active)
                {
                    xdist = Math.Abs(objects[a].x - x);
                    ydist = Math.Abs(objects[a].y - y);
                    // Compares squared distances, so no square root is needed to find the closest.
                    range = xdist * xdist + ydist * ydist;
                    if (range < obRange)
                    {
                        ret = a;
                        obRange = range;
                    }
                }
            }
            return ret;
        }
    }
}
