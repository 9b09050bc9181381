/*
 * Fixed-capacity stack of script states. Every slot is allocated up front, so Push only overwrites
 * a slot's Count, Instruction and Actions. _index points at the top slot and is -1 when the stack
 * is empty. Top, Count and Instruction all read or write that slot, so they need at least one
 * pushed state. Pop only lowers the index and leaves the slot for the next Push to overwrite.
 */
using IxteTia.Escapement.Ballistics;
using System;

namespace IxteTia.Escapement.Ballistics
{
    public sealed class BulletScriptStack
    {
        BulletScriptState[] stack;
        /// <summary>
        /// -1 means empty, and Length is _index + 1, so a stack holding three states has _index 2.
        /// </summary>
        int _index;

        public int Index { get { return _index; } }
        public int Length { get { return _index + 1; } }
        public BulletScriptState Top { get { return stack[_index]; } }
        public byte Count { get { return stack[_index].Count; } set { stack[_index].Count = value; } }
        public byte Instruction { get { return stack[_index].Instruction; } set { stack[_index].Instruction = value; } }

        public BulletScriptStack(int capacity)
        {
            stack = new BulletScriptState[capacity];
            for (int i = 0; i < capacity; i++)
            {
                stack[i] = new BulletScriptState();
            }
            _index = -1;
        }

        public void Clear()
        {
            for (int i = 0; i < stack.Length; i++)
            {
                stack[i].Actions = null;
            }
            _index = -1;
        }

        public void Push(BulletAction.Actions actions, byte count)
        {
            // The stack is full when the next index would reach capacity: with capacity 4, a fifth
            // Push throws.
            if (_index + 1 >= stack.Length)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            _index += 1;
            stack[_index].Count = count;
            // Each pushed state starts again at instruction 0.
            stack[_index].Instruction = 0;
            stack[_index].Actions = actions;
        }

        public BulletScriptState Pop()
        {
            if (_index < 0)
            {
                throw new InvalidOperationException("empty stack");
            }
            BulletScriptState result = stack[_index];
            _index -= 1;
            return result;
        }
    }
}
