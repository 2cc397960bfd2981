// Stand-in for Cobra.Lang, the Cobra language's runtime, which no registry serves:
// only the members that MotoX Stopwatch calls.
using System;
using System.Text;

namespace Cobra.Lang
{
    /// <summary>
    /// Supplies a marker attribute, nil-printing string maker, part joiner and console tip.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class NotNullAttribute : Attribute
    {
    }

    public class PrintStringMaker
    {
        public virtual string MakeString(object value)
        {
            return value == null ? "nil" : value.ToString();
        }
    }

    public static class CobraImp
    {
        public static PrintStringMaker _printStringMaker = new PrintStringMaker();

        public static string MakeString(string[] parts)
        {
            var s = new StringBuilder();
            foreach (var part in parts) {
                s.Append(part);
            }
            return s.ToString();
        }
    }

    public static class CobraCore
    {
        public static void PrintDebuggingTips()
        {
            Console.WriteLine("MotoX Stopwatch stopped on an exception at start; its message and stack trace follow.");
        }
    }
}
