/*
 * Turns an infix arithmetic string into a float. Scan lazily tokenizes the text, Parse reorders
 * the tokens into postfix with the shunting-yard method, and Evaluate runs that postfix on a value
 * stack. The string constructor does all three steps, so the first result is computed on
 * construction. Texts made only of numbers, operators, known functions and named constants stay
 * immutable and keep their cached result, while $n parameters, rand and unknown names make the
 * expression mutable and re-evaluated on each Result call. Unknown names are read from a static
 * variable table shared by every instance, with 1 as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace IxteTia.Escapement.Utility
{
    public sealed class Expression : IEquatable<Expression>
    {
        /// <summary>
        /// Content pipeline reader that stores only the source text and re-parses it at load time
        /// through the string constructor.
        /// </summary>
        public class ExpressionReader : ContentTypeReader<Expression>
        {
            /// <summary>
            /// Always builds a fresh Expression, so any existingInstance passed in is ignored.
            /// </summary>
            public override bool CanDeserializeIntoExistingObject { get { return false; } }

            protected override Expression Read(ContentReader input,
                                                     Expression existingInstance)
            {
                return new Expression(input.ReadString());
            }
        }

        /// <summary>
        /// Negative is unary minus, kept apart from binary Subtraction; Parameter is a $n
        /// placeholder filled from Result's arguments.
        /// </summary>
        private enum TokenType
        {
            Variable,
            Function,
            Value,
            LeftBracket,
            RightBracket,
            Comma,
            Negative,
            Addition,
            Subtraction,
            Multiplication,
            Division,
            Modulo,
            Power,
            Parameter
        }

        /// <summary>
        /// Scan's memory of the previous token: Operator after an operand or a right bracket, None
        /// at the start or after any other symbol. It decides whether '-' is negation or
        /// subtraction.
        /// </summary>
        private enum State
        {
            None,
            Operator,
        }

        /// <summary>
        /// One scanned token: Value holds the number for Value tokens and n for a $n Parameter, and
        /// Name holds function and variable names.
        /// </summary>
        private struct Token : IComparable<Token>, IEquatable<Token>
        {
            public TokenType Type;
            public string Name;
            public float Value;

            /// <summary>
            /// Higher binds tighter. Parse compares only operator tokens, where negation 5, power
            /// 3, multiply/divide/modulo 2 and add/subtract 1 decide the order; Function and Value
            /// fall through to -1.
            /// </summary>
            private int Precedence
            {
                get
                {
                    switch (Type)
                    {
                        case TokenType.LeftBracket:
                        case TokenType.RightBracket:
                            return 6;

                        case TokenType.Negative:
                            return 5;

                        case TokenType.Variable:
                        case TokenType.Parameter:
                            return 4;

                        case TokenType.Power:
                            return 3;

                        case TokenType.Multiplication:
                        case TokenType.Division:
                        case TokenType.Modulo:
                            return 2;

                        case TokenType.Addition:
                        case TokenType.Subtraction:
                            return 1;

                        case TokenType.Comma:
                            return 0;
                    }
                    return -1;
                }
            }

            public bool IsOperator
            {
                get
                {
                    switch (Type)
                    {
                        case TokenType.Negative:
                        case TokenType.Addition:
                        case TokenType.Subtraction:
                        case TokenType.Multiplication:
                        case TokenType.Division:
                        case TokenType.Modulo:
                        case TokenType.Power:
                            return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Negation and power are right-associative, so 2^3^2 parses as 2^(3^2) = 512, while
            /// 8-4-2 groups left as (8-4)-2 = 2.
            /// </summary>
            public bool LeftAssoc
            {
                get
                {
                    switch (Type)
                    {
                        case TokenType.Addition:
                        case TokenType.Subtraction:
                        case TokenType.Multiplication:
                        case TokenType.Division:
                        case TokenType.Modulo:
                            return true;

                        case TokenType.Negative:
                        case TokenType.Power:
                            return false;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Binary operator step. Division throws on a zero divisor, modulo uses the float
            /// remainder with the sign of lhs, and non-binary types yield 0.
            /// </summary>
            public float Evaluate(float lhs, float rhs)
            {
                switch (Type)
                {
                    case TokenType.Addition:
                        return lhs + rhs;

                    case TokenType.Subtraction:
                        return lhs - rhs;

                    case TokenType.Multiplication:
                        return lhs * rhs;

                    case TokenType.Division:
                        if (rhs == 0.0)
                            throw new DivideByZeroException();

                        return lhs / rhs;

                    case TokenType.Modulo:
                        return lhs % rhs;

                    case TokenType.Power:
                        return (float)Math.Pow(lhs, rhs);
                }

                return 0;
            }

            /// <summary>
            /// Trig functions take radians. log and ln both take the natural logarithm, rand scales
            /// a uniform draw in [0,1) by arg, and an unrecognized name yields 0.
            /// </summary>
            public float EvaluateFunction(float arg)
            {
                switch (Name)
                {
                    case "sin":
                        return (float)Math.Sin(arg);

                    case "cos":
                        return (float)Math.Cos(arg);

                    case "tan":
                        return (float)Math.Tan(arg);

                    case "sinh":
                        return (float)Math.Sinh(arg);

                    case "cosh":
                        return (float)Math.Cosh(arg);

                    case "tanh":
                        return (float)Math.Tanh(arg);

                    case "asin":
                        return (float)Math.Asin(arg);

                    case "acos":
                        return (float)Math.Acos(arg);

                    case "atan":
                        return (float)Math.Atan(arg);

                    case "exp":
                        return (float)Math.Exp(arg);

                    case "log":
                        return (float)Math.Log(arg);

                    case "ln":
                        return (float)Math.Log(arg);

                    case "sqrt":
                        return (float)Math.Sqrt(arg);

                    case "round":
                        return (float)Math.Round(arg);

                    case "ceil":
                        return (float)Math.Ceiling(arg);

                    case "floor":
                        return (float)Math.Floor(arg);

                    case "abs":
                        return Math.Abs(arg);

                    case "rand":
                        return (float)random.NextDouble() * arg;
                }

                return 0;
            }

            private Token(TokenType type)
            {
                Type = type;
                Name = null;
                Value = 0;
            }

            private Token(float value)
            {
                Type = TokenType.Value;
                Name = null;
                Value = value;
            }

            private Token(string name)
            {
                Type = TokenType.Variable;
                Name = name;
                Value = 0;
            }

            private Token(string name, TokenType type)
            {
                Type = type;
                Name = name;
                Value = 0;
            }

            /// <summary>
            /// Factories used by Scan, since the constructors are private.
            /// </summary>
            public static Token FromType(TokenType type)
            {
                return new Token(type);
            }
            public static Token FromFloat(float value)
            {
                return new Token(value);
            }
            public static Token FromString(string name)
            {
                return new Token(name);
            }
            public static Token FromStringType(string name, TokenType type)
            {
                return new Token(name, type);
            }

            /// <summary>
            /// Ordering and equality look only at Precedence, so Multiplication == Division is
            /// true; the &lt;= and &lt; checks in Parse rely on this.
            /// </summary>
            public int CompareTo(Token other)
            {
                return this.Precedence.CompareTo(other.Precedence);
            }

            public bool Equals(Token other)
            {
                return this.Precedence == other.Precedence;
            }

            public static bool operator <(Token lhs, Token rhs)
            {
                return lhs.CompareTo(rhs) < 0;
            }
            public static bool operator >(Token lhs, Token rhs)
            {
                return lhs.CompareTo(rhs) > 0;
            }
            public static bool operator ==(Token lhs, Token rhs)
            {
                return lhs.CompareTo(rhs) == 0;
            }
            public static bool operator !=(Token lhs, Token rhs)
            {
                return lhs.CompareTo(rhs) != 0;
            }
            public static bool operator <=(Token lhs, Token rhs)
            {
                return lhs.CompareTo(rhs) <= 0;
            }
            public static bool operator >=(Token lhs, Token rhs)
            {
                return lhs.CompareTo(rhs) >= 0;
            }

            public override bool Equals(object obj)
            {
                return this == (Token)obj;
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Shared by every rand call across all expressions.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Shared constant instances; zero comes from the parameterless constructor, which is
        /// Expression(0f).
        /// </summary>
        private static readonly Expression zero = new Expression();
        private static readonly Expression pi = new Expression(MathHelper.Pi);
        private static readonly Expression tau = new Expression(MathHelper.TwoPi);
        private static readonly Expression e = new Expression(MathHelper.E);

        /// <summary>
        /// Scratch buffer shared by the Scan helpers; each one resets Length to 0 before reading.
        /// </summary>
        private static readonly StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Global variable table keyed by lowercase name. Scan lowercases names too, so lookup is
        /// case-insensitive. Each entry is invoked at evaluation time, so later changes reach
        /// mutable expressions on their next Result.
        /// </summary>
        private static readonly Dictionary<string, ExpressionVariable> variables = new Dictionary<string, ExpressionVariable>();
        /// <summary>
        /// Keyed by int so the value returned by TextReader.Read can be looked up without a cast.
        /// </summary>
        private static readonly Dictionary<int, TokenType> CharToType;

        public static Expression Zero { get { return zero; } }
        public static Expression PI { get { return pi; } }
        public static Expression TAU { get { return tau; } }
        public static Expression E { get { return e; } }

        public static void SetVariable(string key, ExpressionVariable variable)
        {
            variables[key.ToLower()] = variable;
        }
        public static void UnsetVariable(string key)
        {
            variables.Remove(key.ToLower());
        }
        public static void ClearVariables()
        {
            variables.Clear();
        }

        /// <summary>
        /// dirty means no result has been computed since construction; immutable starts true and
        /// Scan clears it. Evaluate returns early only when immutable is true and dirty is false.
        /// </summary>
        private bool dirty;
        private bool immutable;
        private readonly string infix;
        public string Infix { get { return infix; } }
        private readonly List<Token> postfix;
        private float result;

        /// <summary>
        /// Calls Result with no arguments, so any $n parameter counts as 0 here.
        /// </summary>
        public static implicit operator float(Expression exp)
        {
            return exp.Result();
        }
        /// <summary>
        /// Parses at once, so bad text throws at the conversion site.
        /// </summary>
        public static implicit operator Expression(string infix)
        {
            return new Expression(infix);
        }

        public Expression() : this(0.0f) { }
        /// <summary>
        /// Scan is an iterator, so its body, including the lines that clear immutable, runs only as
        /// Parse pulls tokens. By the time Evaluate runs the flag is final, and an immutable text
        /// is computed once here and then cached.
        /// </summary>
        public Expression(string infix)
        {
            this.dirty = true;
            this.immutable = true;
            this.infix = infix;
            this.postfix = new List<Token>();
            this.result = 0.0f;

            Parse(Scan(new StringReader(infix)));
            Evaluate();
        }
        /// <summary>
        /// No token list is built: dirty false and immutable true make every Evaluate return early,
        /// so result is simply value. Infix is formatted with the current culture.
        /// </summary>
        public Expression(float value)
        {
            this.dirty = false;
            this.immutable = true;
            this.infix = value.ToString();
            this.postfix = null;
            this.result = value;
        }
        /// <summary>
        /// Copies the flags and the cached result; the postfix list object itself is shared, not
        /// duplicated.
        /// </summary>
        public Expression(Expression expression)
        {
            this.dirty = expression.dirty;
            this.immutable = expression.immutable;
            this.infix = expression.infix;
            this.postfix = expression.postfix;
            this.result = expression.result;
        }

        static Expression()
        {
            // All three bracket styles map to the same two types, so a pair need not match in
            // kind: "(1+2]" parses like "(1+2)".
            var dict = new Dictionary<int, TokenType>();
            dict.Add('(', TokenType.LeftBracket);
            dict.Add('[', TokenType.LeftBracket);
            dict.Add('{', TokenType.LeftBracket);
            dict.Add(')', TokenType.RightBracket);
            dict.Add(']', TokenType.RightBracket);
            dict.Add('}', TokenType.RightBracket);
            dict.Add(',', TokenType.Comma);
            dict.Add('+', TokenType.Addition);
            dict.Add('-', TokenType.Subtraction);
            dict.Add('*', TokenType.Multiplication);
            dict.Add('/', TokenType.Division);
            dict.Add('%', TokenType.Modulo);
            dict.Add('^', TokenType.Power);
            CharToType = dict;
        }

        /// <summary>
        /// Reads a run of letters and digits, so "x2" is one name; at end of input Peek gives -1,
        /// whose char is neither, which ends the loop.
        /// </summary>
        private static string ScanName(ref TextReader reader)
        {
            sb.Length = 0;
            while (char.IsLetterOrDigit((char)reader.Peek()))
            {
                sb.Append((char)reader.Read());
            }

            return sb.ToString();
        }
        /// <summary>
        /// Reads only digits; an empty run, as in "$" followed by a letter, throws.
        /// </summary>
        private static int ScanInt(ref TextReader reader)
        {
            sb.Length = 0;
            while (char.IsDigit((char)reader.Peek()))
            {
                sb.Append((char)reader.Read());
            }

            if (sb.Length == 0)
            {
                throw new IndexOutOfRangeException("parameter");
            }

            return int.Parse(sb.ToString(), CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Reads digits with an optional fractional part, parsed with the invariant culture so '.'
        /// is always the decimal separator; no sign or exponent is read here.
        /// </summary>
        private static float ScanReal(ref TextReader reader)
        {
            sb.Length = 0;
            while (char.IsDigit((char)reader.Peek()))
            {
                sb.Append((char)reader.Read());
            }

            if (reader.Peek() == '.')
            {
                reader.Read();
                sb.Append('.');

                while (char.IsDigit((char)reader.Peek()))
                {
                    sb.Append((char)reader.Read());
                }
            }

            return float.Parse(sb.ToString(), CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Yields tokens lazily and updates state and immutable as it goes; characters that match
        /// no rule and are not in CharToType are consumed and dropped.
        /// </summary>
        private IEnumerator<Token> Scan(TextReader reader)
        {
            State state = State.None;

            while (reader.Peek() != -1)
            {
                char c = (char)reader.Peek();

                if (char.IsWhiteSpace(c))
                {
                    reader.Read();
                }
                else if (c == '$')
                {
                    state = State.Operator;
                    immutable = false;

                    reader.Read();
                    int param = ScanInt(ref reader);

                    // ScanInt allows only digits, so this check rejects $0; numbering starts at 1
                    // to match arguments[n - 1] in Evaluate.
                    if (param <= 0)
                    {
                        throw new IndexOutOfRangeException("parameter");
                    }

                    yield return new Token()
                    {
                        Name = "$" + param,
                        Type = TokenType.Parameter,
                        Value = param
                    };
                }
                else if (char.IsLetter(c))
                {
                    state = State.Operator;
                    // Lowercased so names such as "SIN" or "Pi" match the cases below and the
                    // variable table.
                    string token = ScanName(ref reader).ToLower();

                    switch (token)
                    {
                        case "sin":
                        case "cos":
                        case "tan":

                        case "sinh":
                        case "cosh":
                        case "tanh":

                        case "asin":
                        case "acos":
                        case "atan":

                        case "exp":
                        case "log":
                        case "ln":
                        case "sqrt":
                        case "round":
                        case "abs":
                        case "floor":
                        case "ceil":
                            yield return Token.FromStringType(token, TokenType.Function);
                            break;

                        case "min":
                        case "max":
                            throw new NotImplementedException(token);

                        // Marks the expression mutable so every Result draws a new random value.
                        case "rand":
                            immutable = false;
                            yield return Token.FromStringType(token, TokenType.Function);
                            break;

                        // Named constants become plain Value tokens, so text such as "2*pi" stays
                        // immutable.
                        case "pi":
                            yield return Token.FromFloat(MathHelper.Pi);
                            break;

                        case "tau":
                            yield return Token.FromFloat(MathHelper.TwoPi);
                            break;

                        case "e":
                            yield return Token.FromFloat(MathHelper.E);
                            break;

                        // Direction names likewise become Value tokens taken from Geometry's
                        // constants.
                        case "up":
                            yield return Token.FromFloat(Geometry.UP);
                            break;
                        case "upright":
                            yield return Token.FromFloat(Geometry.UP_RIGHT);
                            break;
                        case "right":
                            yield return Token.FromFloat(Geometry.RIGHT);
                            break;
                        case "downright":
                            yield return Token.FromFloat(Geometry.DOWN_RIGHT);
                            break;
                        case "down":
                            yield return Token.FromFloat(Geometry.DOWN);
                            break;
                        case "downleft":
                            yield return Token.FromFloat(Geometry.DOWN_LEFT);
                            break;
                        case "left":
                            yield return Token.FromFloat(Geometry.LEFT);
                            break;
                        case "upleft":
                            yield return Token.FromFloat(Geometry.UP_LEFT);
                            break;

                        default:
                            // Any other name is a variable, resolved only during evaluation, so
                            // the expression becomes mutable.
                            immutable = false;
                            yield return Token.FromString(token);
                            break;
                    }
                }
                else if (char.IsDigit(c))
                {
                    state = State.Operator;
                    yield return Token.FromFloat(ScanReal(ref reader));
                }
                else
                {
                    int chr = reader.Read();

                    // For example, "-2" and "3*-2" give Negative, while "3-2" and "(1)-2" give
                    // Subtraction.
                    if (chr == '-' && state == State.None)
                    {
                        yield return Token.FromType(TokenType.Negative);
                    }
                    else if (CharToType.ContainsKey(chr))
                    {
                        // Only a right bracket counts as ending an operand; after any other symbol
                        // the next '-' is negation.
                        state = CharToType[chr] == TokenType.RightBracket ? State.Operator : State.None;
                        yield return Token.FromType(CharToType[chr]);
                    }
                }
            }
        }
        /// <summary>
        /// Shunting-yard conversion: numbers, variables and parameters go straight to postfix,
        /// functions and left brackets wait on the stack, and each operator pops stronger ones
        /// before being pushed.
        /// </summary>
        private void Parse(IEnumerator<Token> ts)
        {
            var stack = new Stack<Token>();

            postfix.Clear();

            while (ts.MoveNext())
            {
                switch (ts.Current.Type)
                {
                    case TokenType.Variable:
                        postfix.Add(ts.Current);
                        break;

                    case TokenType.Value:
                        postfix.Add(ts.Current);
                        break;

                    case TokenType.Function:
                        stack.Push(ts.Current);
                        break;

                    case TokenType.Parameter:
                        postfix.Add(ts.Current);
                        break;

                    case TokenType.Comma:
                        {
                            // Moves operators back to the enclosing bracket, leaving the bracket
                            // on the stack.
                            do
                            {
                                postfix.Add(stack.Pop());
                            }
                            while (stack.Peek().Type != TokenType.LeftBracket);
                        }
                        break;

                    case TokenType.Negative:
                    case TokenType.Addition:
                    case TokenType.Subtraction:
                    case TokenType.Multiplication:
                    case TokenType.Division:
                    case TokenType.Modulo:
                    case TokenType.Power:
                        {
                            while (stack.Count > 0)
                            {
                                Token token = stack.Peek();
                                // Pops while the top is an operator at least as strong, or
                                // strictly stronger when the incoming one is right-associative. In
                                // "2+3*4", '+' is weaker than '*', so nothing pops and the postfix
                                // is 2 3 4 * + = 14. Negation outranks power, so "-2^2" yields 2
                                // neg 2 ^ = 4.
                                if (token.IsOperator && ((ts.Current.LeftAssoc && ts.Current <= stack.Peek()) || (!ts.Current.LeftAssoc && ts.Current < stack.Peek())))
                                {
                                    postfix.Add(stack.Pop());
                                }
                                else
                                {
                                    break;
                                }
                            }
                            stack.Push(ts.Current);
                        }
                        break;

                    case TokenType.LeftBracket:
                        stack.Push(ts.Current);
                        break;

                    case TokenType.RightBracket:
                        {
                            // Flushes operators down to the nearest left bracket and discards it;
                            // a function right below is emitted next, so "sin(x)" becomes x sin.
                            while (stack.Peek().Type != TokenType.LeftBracket)
                            {
                                postfix.Add(stack.Pop());
                            }

                            stack.Pop();

                            if (stack.Count > 0 && stack.Peek().Type == TokenType.Function)
                            {
                                postfix.Add(stack.Pop());
                            }
                        }
                        break;
                }
            }

            // Operators still waiting are appended in stack order.
            while (stack.Count > 0)
            {
                postfix.Add(stack.Pop());
            }
        }

        /// <summary>
        /// Per-instance value stack reused across evaluations.
        /// </summary>
        private Stack<float> stack = new Stack<float>();
        /// <summary>
        /// Evaluation without arguments: every $n contributes 0, and other tokens behave as in the
        /// overload below.
        /// </summary>
        private void Evaluate()
        {
            if (immutable && !dirty)
            {
                return;
            }

            stack.Clear();

            foreach (var token in postfix)
            {
                if (token.Type == TokenType.Value)
                {
                    stack.Push(token.Value);
                }

                else if (token.Type == TokenType.Parameter)
                {
                    stack.Push(0);
                }

                else if (token.Type == TokenType.Variable)
                {
                    if (variables.ContainsKey(token.Name))
                    {
                        // The variable's delegate is called on each evaluation, so the value
                        // tracks its current state.
                        stack.Push(variables[token.Name]());
                    }
                    else
                    {
                        // An unset variable counts as 1, so "2*x" gives 2 until x is set.
                        stack.Push(1.0f);
                    }
                }

                else if (token.Type == TokenType.Negative)
                {
                    // Negation pops a single operand, so "-3" leaves -3.
                    stack.Push(-1 * stack.Pop());
                }

                else if (token.IsOperator)
                {
                    // rhs is popped first because it was pushed last; for "5-2" the postfix 5 2 -
                    // gives lhs 5 and rhs 2, for a result of 3.
                    float rhs = stack.Pop();
                    float lhs = stack.Pop();

                    stack.Push(token.Evaluate(lhs, rhs));
                }

                else if (token.Type == TokenType.Function)
                {
                    // A function with nothing on the stack is skipped.
                    if (stack.Count > 0)
                    {
                        stack.Push(token.EvaluateFunction(stack.Pop()));
                    }
                }
            }

            // result changes only when exactly one value remains; otherwise the previous result is
            // kept, for example the 0 set for empty text.
            if (stack.Count == 1)
            {
                this.result = stack.Pop();
            }

            this.dirty = false;

            // An immutable expression returns early from now on, so its stack is shrunk.
            if (immutable)
            {
                stack.TrimExcess();
            }
        }

        /// <summary>
        /// Works like Evaluate(), except that $n pushes arguments[n - 1]; for example, "$1*2" with
        /// argument 3 yields 6. Result(float) passes one argument, so only $1 has a value there.
        /// </summary>
        private void Evaluate(params float[] arguments)
        {
            if (immutable && !dirty)
            {
                return;
            }

            stack.Clear();

            foreach (var token in postfix)
            {
                if (token.Type == TokenType.Value)
                {
                    stack.Push(token.Value);
                }

                else if (token.Type == TokenType.Parameter)
                {
                    stack.Push(arguments[(int)token.Value - 1]);
                }

                else if (token.Type == TokenType.Variable)
                {
                    if (variables.ContainsKey(token.Name))
                    {
                        stack.Push(variables[token.Name]());
                    }
                    else
                    {
                        stack.Push(1.0f);
                    }
                }

                else if (token.Type == TokenType.Negative)
                {
                    stack.Push(-1 * stack.Pop());
                }

                else if (token.IsOperator)
                {
                    float rhs = stack.Pop();
                    float lhs = stack.Pop();

                    stack.Push(token.Evaluate(lhs, rhs));
                }

                else if (token.Type == TokenType.Function)
                {
                    if (stack.Count > 0)
                    {
                        stack.Push(token.EvaluateFunction(stack.Pop()));
                    }
                }
            }

            if (stack.Count == 1)
            {
                this.result = stack.Pop();
            }

            this.dirty = false;

            if (immutable)
            {
                stack.TrimExcess();
            }
        }

        /// <summary>
        /// Mutable expressions are recomputed on each call; immutable ones return the cached value.
        /// </summary>
        public float Result()
        {
            Evaluate();

            return result;
        }
        public float Result(float p1)
        {
            Evaluate(new[] { p1 });
            return result;
        }

        /// <summary>
        /// Two immutable expressions compare by value, so "1+1" equals "2" and new Expression(2f);
        /// otherwise the raw Infix texts are compared, case included.
        /// </summary>
        public bool Equals(Expression other)
        {
            if (immutable && other.immutable)
            {
                return Result() == other.Result();
            }

            return this.Infix == other.Infix;
        }
        /// <summary>
        /// Hashes the value when immutable, matching the value comparison in Equals, and the text
        /// otherwise.
        /// </summary>
        public override int GetHashCode()
        {
            if (immutable)
            {
                return Result().GetHashCode();
            }

            return infix.GetHashCode();
        }

        /// <summary>
        /// Returns the text as given, or the formatted number for the float constructor.
        /// </summary>
        public override string ToString()
        {
            return infix;
        }
    }
}
