/*
 * Builds enemies of each EnemyType into the shared object array and draws them through the
 * instanced model pipeline it inherits, with one cloned animated toon shader per subtype. New
 * fills the slot at count, then the inherited New resets it, advances count, rebuilds the
 * instancing arrays and copies the subtype height onto it. Update flags pending changes every
 * frame so those arrays are rebuilt after movement. Shader and ToonShader wrap an Effect so
 * callers set its parameters through typed properties.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using GameStateManagement;

namespace DrasaZo
{
    public class EnemyCollection : InstancedModelCollection
    {
        /// <summary>
        /// Truffle hunters are added here by New and emptied only by Reset.
        /// </summary>
        public List<EnemyObject> ActiveTruffleHunters = new List<EnemyObject>();
        /// <summary>
        /// A factory rather than a shader, so LoadContent can call it once per subtype and give
        /// each of the eight types its own clone.
        /// </summary>
        private static Func<IInstancedShader> getEnemyShader = () => ScreenManager.colMan.Shaders.CloneInstancedToonWithAnimation();
        public EnemyCollection(GraphicsDevice device, string textureName, int maxObjects, CollectionManager colMan)
            : base(device, textureName, maxObjects, getEnemyShader, 8, colMan)
        {
            // Types 0 and 3 use technique 2 and type 1 uses technique 1; the other five of the
            // eight stay at 0. Reset applies these to the instanced shaders unless edit mode picks
            // technique 6.
            this.techniques[0] = 2;
            this.techniques[1] = 1;
            this.techniques[3] = 2;
        }

        public void New(float x, float y, float z, EnemyType enemyType, float enemyShootRate, float enemyRot,float enemySize,float enemyVel)
        {

            // When the array is full nothing is created and count is unchanged.
            if (count < maxObjects)
            {
                switch (enemyType)
                {
                    case EnemyType.Moorey:
                        objects[count] = new EnemyMoorey(new Vector2(1.5f), enemyRot, EnemyType.Moorey,null);
                        break;
                    case EnemyType.Cone:
                        objects[count] = new EnemyCone(new Vector2(0.5f), enemyRot,  null);
                        // The cone is given a low body mass of 0.05.
                        EnemyObject econe = objects[count] as EnemyObject;
                        econe.body.mass = 0.05f;
                        break;
                    case EnemyType.TruffleHunter:
                        objects[count] = new EnemyTruffleHunter(enemyRot);
                        ActiveTruffleHunters.Add(objects[count] as EnemyObject);
                        break;
                    case EnemyType.Bikini:
                        objects[count] = new EnemyMoorey(new Vector2(1.5f), enemyRot, EnemyType.Bikini, null);
                        break;
                    case EnemyType.SeekerPlus:
                        objects[count] = new EnemySeekerPlus(0, 0, enemyRot, null);
                        break;
                    case EnemyType.Turret:
                        objects[count] = new EnemyTurret(0, 0, enemyRot, enemyShootRate,enemyVel  ,null);
                        break;
                    case EnemyType.Tank:
                        objects[count] = new EnemyTank(0, 0, enemyRot, enemyShootRate, enemyVel, null);
                        break;
                    case EnemyType.PowerUpHolder:
                        // PowerUpHolder uses the plain EnemyObject with five life and cannot be
                        // bumped.
                        objects[count] = new EnemyObject(new Vector2(1), 0, (Int32)enemyType, null);
                        objects[count].maxLife = 5;
                        objects[count].bumpable = false;
                        break;
                }
                // We set fullreset to false otherwise an infinite loop occurs due to the enemy subtype attempting to change to a truffle hunter when its's within 30m of a holed truffle on load
                // (Because we use free flow truffle hunters now)
                base.New(x, y, z,false);
              
            }
        }

        public override void Reset()
        {
            ActiveTruffleHunters.Clear();
            base.Reset();
        }
        public override void Update(float deltaTime)
        {
            // Set before the base update so the inherited update rebuilds the matrix and colour
            // arrays every frame, even when the base update skips a deltaTime of 0.5 or more.
            this.hasPendingChanges = true;
            base.Update(deltaTime);
        }



    }

    public class Shader
    {
        private Effect _effect;
        private EffectParameter _viewProjParam, _worldParam, _diffuseParam;
        public Shader(Effect effect)
        {
            // The field must be set first, because the parameter lookups below read it through the
            // Effect property.
            _effect = effect;
            _viewProjParam = this.Effect.Parameters["ViewProj"];
            _worldParam = this.Effect.Parameters["World"];
            _diffuseParam = this.Effect.Parameters["DiffuseTexture"];
        }

        public Effect Effect { get { return _effect; } }
        /// <summary>
        /// These setters write straight into the wrapped Effect, so a value stays in place for
        /// every later draw with that effect until it is set again.
        /// </summary>
        public Matrix ViewProj { set { _viewProjParam.SetValue(value); } }
        public Matrix World { set { _worldParam.SetValue(value); } }
        public Texture2D Diffuse { set { _diffuseParam.SetValue(value); } }
    }
    public class ToonShader : Shader
    {
        private EffectParameter _lightPosParam;
        private EffectParameter _maxHeightParam;
        private EffectParameter _aniVectorParam;
        private EffectParameter _saturationParam;
        private EffectParameter _maskColourParam;
        private EffectParameter _isMaskedParam;
        public ToonShader(Effect effect)
            : base(effect)
        {
            _lightPosParam = effect.Parameters["LightPos"];
            _maxHeightParam = effect.Parameters["MaxHeight"];
            _aniVectorParam = effect.Parameters["AniVector"];
            _saturationParam = effect.Parameters["Saturation"];
            _maskColourParam = effect.Parameters["MaskOutputColour"];
            _isMaskedParam = effect.Parameters["IsMasked"];
            // The cel lookup texture is bound once here, so it must already be loaded on the
            // collection manager before any toon shader is built.
            effect.Parameters["CelMap"].SetValue(ScreenManager.colMan.toonLookup);
        }
        public Vector4 lightPos { set { _lightPosParam.SetValue(value); } }
        public float MaxHeight { set { _maxHeightParam.SetValue(value); } }
        public float AniVector { set { _aniVectorParam.SetValue(value); } }
        public float Saturation { set { _saturationParam.SetValue(value); } }
        public Vector4 MaskOutputColour { set { _maskColourParam.SetValue(value); } }
        public Boolean IsMasked { set { _isMaskedParam.SetValue(value); } }
    }
}
