/*
 * Composite scripting instruction that counts as complete only when every wrapped instruction
 * reports IsComplete. Update passes the same time step to each wrapped instruction, including ones
 * already complete, so they all advance together.
 */
using System;
using System.Collections.Generic;

namespace IxteTia.Escapement.Scripting
{
    public class WaitForAllOf : IInstruction
    {
        /// <summary>
        /// Keyed by argument position, 0 to n-1.
        /// </summary>
        private Dictionary<int, IInstruction> instructions;

        public bool IsComplete {
            get {
                foreach (IInstruction instruction in instructions.Values) {
                    if (!instruction.IsComplete) {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// The two and three argument overloads let those common calls bind without allocating a
        /// params array.
        /// </summary>
        public WaitForAllOf (IInstruction instruction0,IInstruction instruction1)
        {
            this.instructions = new Dictionary<int, IInstruction>(2);

            this.instructions[0] = instruction0;
            this.instructions[1] = instruction1;
        }

        public WaitForAllOf (IInstruction instruction0,IInstruction instruction1,IInstruction instruction2)
        {
            this.instructions = new Dictionary<int, IInstruction>(3);

            this.instructions[0] = instruction0;
            this.instructions[1] = instruction1;
            this.instructions[2] = instruction2;
        }

        public WaitForAllOf (params IInstruction[] instructions)
        {
            // An empty list is rejected, since IsComplete would otherwise report true at once with
            // nothing to wait on.
            if (instructions.Length == 0) {
                throw new ArgumentException ("instructions");
            }

            this.instructions = new Dictionary<int, IInstruction>(instructions.Length);

            for (int i = 0; i < instructions.Length; ++i) {
                this.instructions [i] = instructions [i];
            }
        }

        public void Update(float dt)
        {
            foreach (IInstruction instruction in instructions.Values) {
               instruction.Update (dt);
            }
        }

        public void OnComplete()
        {
        }
    }
}
