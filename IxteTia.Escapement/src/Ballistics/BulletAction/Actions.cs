/*
 * Interprets a bullet's script, held as an ordered list of actions, against the bullet's script
 * state. Run resumes at bullet.Script.Instruction and handles each action by its type. It stops
 * early at Kill, at Wait, at a newly pushed Repeat block or at a CmpValue whose test passes.
 * Nested blocks are pushed onto bullet.Script with a repeat count and popped when that count runs
 * out. A true result means the script can go on at once within this update; false means it must
 * stop for now.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class Actions : List<IBulletAction>
    {
        public Actions()
        {
        }

        public Actions(IEnumerable<IBulletAction> actions) : base(actions)
        {
        }

        /// <summary>
        /// dt is the update length; mu is the blend factor between the bullet's old and current
        /// state that value evaluation and StorePosition use.
        /// </summary>
        public bool Run(Bullet bullet, float dt, float mu)
        {
            if (!bullet.IsEnabled)
            {
                return false;
            }

            // With no wait pending, the actions act on the bullet's latest state, so the blend
            // factor is forced to 1.
            if (bullet.Wait <= 0)
            {
                mu = 1;
            }

            // Each pass of this loop is one repetition of the block. A state whose Count is
            // already 0 goes straight to the pop below.
            while (bullet.Script.Count > 0)
            {
                while (bullet.Script.Instruction < this.Count)
                {
                    // The index advances before the action runs, so any early return resumes at
                    // the following action.
                    IBulletAction action = this[bullet.Script.Instruction++];

                    if (action is Kill)
                    {
                        // Actions after Kill are not run, and the false result ends this update's
                        // script work.
                        bullet.Deactivate();
                        return false;
                    }
                    else if (action is Wait)
                    {
                        // A wait at or below zero has elapsed, and any negative overshoot is
                        // absorbed by the new time.
                        if (bullet.Wait <= 0)
                        {
                            bullet.Wait += ((Wait)action).Time.Result();
                            return false; // <<<<<<<<<<< ONLY EXIT WHEN WAIT DELAY HAS JUST BEEN ADDED
                        }
                        else
                        {
                            // A wait is still pending here. For example, Wait 0.005 plus Time 0.01
                            // gives 0.015, which is under a dt of 0.0167, so true lets this wait
                            // also end inside the same update.
                            bullet.Wait += ((Wait)action).Time.Result();
                            return bullet.Wait < dt; // <<<<<<<<<<< RUN IF WAIT DROPS SHORT OF A UPDATE
                        }
                    }
                    else if (action is Fire)
                    {
                        BulletManager.Fire((Fire)action, bullet, mu);
                    }
                    else if (action is Repeat)
                    {
                        byte count = (byte)((Repeat)action).Count.Result();

                        // A count of zero skips the block and moves on to the next action.
                        if (count > 0)
                        {
                            bullet.Script.Push(((Repeat)action).Actions, count);
                            return true; // <<<<<<<<<<< ONLY EXIT WHEN REPEAT HAS JUST BEEN SET
                        }
                    }
                    else if (action is ChangeSpeed)
                    {
                        float time = ((ChangeSpeed)action).Time.Result();

                        // Time zero clears any speed target and sets the speed at once; otherwise
                        // the change is spread over Time. Direction below works the same way.
                        if (time == 0)
                        {
                            bullet.ClearTargetSpeed();
                            bullet.BulletSpeed = ((ChangeSpeed)action).Speed.GetValue(bullet, BulletProperty.Speed, mu);
                        }
                        else
                        {
                            bullet.SetTargetSpeed(((ChangeSpeed)action).Speed.GetValue(bullet, BulletProperty.Speed, mu), time);
                        }
                    }
                    else if (action is ChangeDirection)
                    {
                        float time = ((ChangeDirection)action).Time.Result();

                        if (time == 0)
                        {
                            bullet.ClearTargetDirection();
                            bullet.BulletDirection = ((ChangeDirection)action).Direction.GetValue(bullet, BulletProperty.Direction, mu);
                        }
                        else
                        {
                            bullet.SetTargetDirection(((ChangeDirection)action).Direction.GetValue(bullet, BulletProperty.Direction, mu), time, ((ChangeDirection)action).UseShortAngle);
                        }
                    }
                    else if (action is ChangeColor)
                    {
                        float time = ((ChangeColor)action).Time.Result();

                        // Unlike speed and direction, an instant color change clears no color
                        // target.
                        if (time == 0)
                        {
                            bullet.Color = ((ChangeColor)action).Color;
                        }
                        else
                        {
                            bullet.SetTargetColor(((ChangeColor)action).Color, time);
                        }
                    }
                    else if (action is StoreSpeed)
                    {
                        bullet.BulletSpeedStored = ((StoreSpeed)action).Speed.GetValue(bullet, BulletProperty.Speed, mu);
                    }
                    else if (action is StoreDirection)
                    {
                        bullet.BulletDirectionStored = ((StoreDirection)action).Direction.GetValue(bullet, BulletProperty.Direction, mu);
                    }
                    else if (action is StorePosition)
                    {
                        // For example, old (0,0), current (10,0), mu 0.5 and Offset (0,5) store
                        // (5,5).
                        bullet.BulletPositionStored = Vector2.Lerp(bullet.BulletPositionOld, bullet.BulletPosition, mu) + ((StorePosition)action).Offset;
                    }
                    else if (action is PrimeSpeed)
                    {
                        bullet.BulletSpeedPrevious = ((PrimeSpeed)action).Speed.GetValue(bullet, BulletProperty.Speed, mu);
                    }
                    else if (action is PrimeDirection)
                    {
                        bullet.BulletDirectionPrevious = ((PrimeDirection)action).Direction.GetValue(bullet, BulletProperty.Direction, mu);
                    }
                    else if (action is PlaySound)
                    {
                        Audio.AudioManager.PlayCue(((PlaySound)action).Cue);
                    }
                    else if (action is CmpValue)
                    {
                        CmpValue comparison = (CmpValue)action;

                        // The block is pushed once when CompareTo equals Result, for example
                        // Result 0 when Lhs equals Rhs; otherwise the action is skipped.
                        if (comparison.Lhs.Result().CompareTo(comparison.Rhs.Result()) == comparison.Result)
                        {
                            bullet.Script.Push(comparison.Actions, 1);
                            return true;
                        }
                    }
                }

                // This is the end of the block: rewind it and use up one repetition, so a Repeat
                // count of 3 runs its block three times.
                bullet.Script.Instruction = 0;
                bullet.Script.Count--;
            }

            // The block is finished; popping it and returning true lets the caller go on with the
            // block pushed below it.
            bullet.Script.Pop();
            return true;
        }

        /// <summary>
        /// Copies the list through each action's Clone, so how much the copy shares depends on each
        /// action type.
        /// </summary>
        public Actions Clone()
        {
            Actions actions = new Actions();

            foreach (IBulletAction action in this)
            {
                actions.Add(action.Clone());
            }

            return actions;
        }
    }
}
