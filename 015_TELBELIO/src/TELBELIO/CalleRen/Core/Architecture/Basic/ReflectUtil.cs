/*
 * Reports the name, declaring class and namespace of a method found on the current call stack.
 */
namespace TELBELIO.CalleRen.Core.Architecture.Basic
{
    using System.Diagnostics;
    using System.Reflection;

    public static class ReflectUtil
    {
        public static string[] GetMethodName(int skipFrames = 1, bool hasNameSpace = true, bool hasClassName = true)
        {
            // Frame 0 is this method itself, so the default of 1 names its caller.
            MethodBase method = new StackFrame(skipFrames, true).GetMethod();
            // Slots hold name, class and namespace in that order; unrequested slots stay null, and
            // all do when no method is found.
            string[] f = new string[3];

            if (method == null)
            {
                return f;
            }

            f[0] = method.Name;
            if (hasClassName)
            {
                f[1] = method.DeclaringType.Name;
            }

            if (hasNameSpace)
            {
                f[2] = method.DeclaringType.Namespace;
            }

            return f;
        }
    }
}
