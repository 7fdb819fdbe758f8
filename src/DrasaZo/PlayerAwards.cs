/*
 * Animates award icons that fly into rows of the results table. PlayerAwardType provides a fixed
 * set of shared award instances, and each one's Number selects a sprite frame. PlayerAward moves
 * one icon in from off-screen right while it shrinks. After half a second it homes in on its row
 * at scale 1 and triggers a single points or penalty pop on that row. PlayerAwards holds up to
 * eight icons, loads their sprite sheet, and updates and draws them in the order they were added.
 */
using System;
using System.Linq;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace DrasaZo
{
    public class PlayerAwardType
    {
        public int Number;
        public string Name;

        public PlayerAwardType(int number, string name)
        {
            Number = number;
            Name = name;
        }

        /// <summary>
        /// Awards are compared with == elsewhere, which is reference equality for this class, so
        /// these shared instances must be used rather than newly constructed ones.
        /// </summary>
        static PlayerAwardType _agro = new PlayerAwardType(0, "Agro");
        public static PlayerAwardType Agro
        {
            get
            {
                return _agro;
            }
        }

        static PlayerAwardType _colourist = new PlayerAwardType(1,"Colourist");
        public static PlayerAwardType Colourist
        {
            get
            {
                return _colourist;
            }
        }

        static PlayerAwardType _escapee = new PlayerAwardType(2, "Escapee");
        public static PlayerAwardType Escapee
        {
            get
            {
                return _escapee;
            }
        }

        static PlayerAwardType _infector = new PlayerAwardType(3,"Infector");
        public static PlayerAwardType Infector
        {
            get
            {
                return _infector;
            }
        }

        static PlayerAwardType _last = new PlayerAwardType(4, "Last");
        public static PlayerAwardType Last
        {
            get
            {
                return _last;
            }
        }

        static PlayerAwardType _truffleHunter = new PlayerAwardType(5, "TruffleHunter");
        public static PlayerAwardType TruffleHunter
        {
            get { return _truffleHunter; }
        }
    }

    public class PlayerAward
    {
        private ResultTableLine _line;
        public PlayerAwardType Type;

        /// <summary>
        /// Icons start far off-screen to the right at x 2000, at scale 100.
        /// </summary>
        public Vector2 Pos = new Vector2(2000f, 0f);
        private Vector2 _target;
        private Vector2 _vector;

        public float Scale = 100;
        private float _scaleVector;
        private float _tickCount = 0f;

        bool _hasHit = false;

        public PlayerAward(ResultTableLine line, PlayerAwardType type)
        {
            Type = type;
            _line = line;
            // set the target to the line position
            _target = new Vector2(line.Target.X + ResultsTable.awardX, line.Target.Y);
            // _vector is the whole start-to-target offset. Moving at twice that per second covers
            // it in exactly 0.5 s, which matches the switch at _tickCount 0.5. Likewise, Scale
            // drops by 200 per second, from 100 to about 0.
            _vector = Vector2.Subtract(_target, Pos);

            _scaleVector = Scale;
        }

        public void Update(float deltaTime)
        {
            _tickCount = _tickCount + deltaTime;
            if (_tickCount > 0.5f)
            {
                // The icon closes 10*deltaTime of the remaining gap each frame (about a sixth at
                // 60 fps), so it also follows any new target set by SetTarget.
                Pos = Pos + ((_target - Pos) * 10f * deltaTime);
                Scale = 1f;
                // _hasHit makes the pop fire only on the first frame after 0.5 s.
                if (!_hasHit)
                {
                    _hasHit = true;
                    // The Last award pops the row's penalty column; every other type pops its
                    // points.
                    if (Type == PlayerAwardType.Last)
                    {
                        _line.PopPenalties();
                    }
                    else
                    {
                        _line.PopPoints();
                    }
                }
            }
            else
            {
                Pos = Pos + (_vector * 2f * deltaTime);
                Scale = Scale - (_scaleVector * 2f * deltaTime);
            }
        }
        /// <summary>
        /// Re-reads the row's current target so that an icon follows its row when the table is
        /// re-sorted.
        /// </summary>
        public void SetTarget()
        {
            _target = new Vector2(_line.Target.X + ResultsTable.awardX, _line.Target.Y);
        }
    }

    public class PlayerAwards
    {
        const int MaxAwards = 8;
        private PlayerAward[] _awards = new PlayerAward[MaxAwards];
        private int _count = 0;

        public PlayerAwards()
        {
            
        }

        private SpriteSheet _sprites;
        private static Vector2 _origin = new Vector2(0.5f, 0.5f);

        public void LoadContent(ContentManager content)
        {
            _sprites = content.Load<SpriteSheet>("Content\\Awards\\Awards");
        }

        public void Reset()
        {
            // Only the count is cleared; old entries stay in the array until later Adds overwrite
            // them.
            _count = 0;
        }

        public void Add(ResultTableLine line, PlayerAwardType type)
        {
            // The array has eight slots, so Reset must be called before a ninth award is added.
            _awards[_count] = new PlayerAward(line, type);
            _count++;
        }

        public void Draw(SpriteBatch sBatch, ref Color c)
        {
            for (int i = 0; i < _count; i++)
            {
                var a = _awards[i];
                var s = _sprites.SourceRectangle(a.Type.Number);
                // The origin is a quarter of the frame width and half its height, so the icon
                // anchors left of its centre. c tints every icon alike.
                sBatch.Draw(_sprites.Texture, a.Pos, s, c, 0f, new Vector2(s.Width/4, s.Height/2), a.Scale, SpriteEffects.None, 0f);
            }
        }

        public void Update(float deltaTime)
        {
            for (int i = 0; i < _count; i++)
            {
                _awards[i].Update(deltaTime);
            }
        }

        internal void UpdateTargets()
        {
            for (int i = 0; i < _count; i++)
            {
                _awards[i].SetTarget();
            }
        }
    }
}
