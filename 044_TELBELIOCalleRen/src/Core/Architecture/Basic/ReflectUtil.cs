/*
 * Reads the method a given number of frames up the call stack and returns its name, declaring type
 * name and namespace in slots 0, 1 and 2; slots turned off or a missing frame stay null.
 */
using System.Diagnostics;
using System.Reflection;

namespace TELBELIO.CalleRen.Core.Architecture.Basic
{
    public static class ReflectUtil
    {
        public static string[] GetMethodName(int skipFrames = 1, bool hasNameSpace = true, bool hasClassName = true)
        {
            MethodBase method = new StackFrame(skipFrames, true).GetMethod();
            var results = new string[3];
            if (method == null)
                return results;

            results[0] = method.Name;
            if(hasClassName)
                results[1] = method.DeclaringType.Name;

            if(hasNameSpace)
                results[2] = method.DeclaringType.Namespace;
            
            return results;
        }
    }
}
