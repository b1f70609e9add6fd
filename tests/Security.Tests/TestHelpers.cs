using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    static class TestHelpers
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Calls a method of the object as its own event wiring calls it.</summary>
        public static object Call(object target, string method, params object[] args)
        {
            foreach (MethodInfo m in target.GetType().GetMethods(All))
            {
                if (m.Name == method && m.GetParameters().Length == args.Length)
                {
                    try { return m.Invoke(target, args); }
                    catch (TargetInvocationException e) { throw e.InnerException; }
                }
            }
            throw new MissingMethodException(method);
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, All).GetValue(target);
        }

        /// <summary>Copies a UTF-8 string into unmanaged memory, as a native caller passes it.</summary>
        public static IntPtr Native(string s, out int len)
        {
            byte[] b = Encoding.UTF8.GetBytes(s);
            len = b.Length;
            IntPtr p = Marshal.AllocHGlobal(Math.Max(1, b.Length));
            Marshal.Copy(b, 0, p, b.Length);
            return p;
        }

        public static string Read(IntPtr p, int len)
        {
            byte[] b = new byte[len];
            Marshal.Copy(p, b, 0, len);
            return Encoding.UTF8.GetString(b);
        }
    }
}
