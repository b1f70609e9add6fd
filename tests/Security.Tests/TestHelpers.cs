using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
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

        public static object CallStatic(Type type, string method, params object[] args)
        {
            try { return type.GetMethod(method, All).Invoke(null, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// Runs the action on the first visible form of type T that is ready; arm it before the
        /// call that opens the form, and call the returned check after. The action runs inside
        /// that form's modal loop; if it throws, the form is closed and the check rethrows.
        /// </summary>
        public static Action WhenOpen<T>(Action<T> action, Func<T, bool> ready = null) where T : Form
        {
            Exception failure = null;
            bool ran = false;
            Timer t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (ready == null || ready(f)));
                if (form == null) return;
                t.Stop();
                ran = true;
                try { action(form); }
                catch (Exception ex) { failure = ex; form.Close(); }
            };
            t.Start();
            return () =>
            {
                t.Stop();
                if (failure != null) throw new Exception("in " + typeof(T).Name, failure);
                if (!ran) throw new Exception(typeof(T).Name + " did not open");
            };
        }

        /// <summary>The wizard is ready once its start timer has filled in the instruction.</summary>
        public static bool WizardReady(AlreNor.EZWizard wizard)
        {
            string text = Get<Label>(wizard, "InstructionLabel").Text;
            return text != "" && text != "instruction";
        }

        /// <summary>
        /// Answers the next message boxes, one after the other, with the named buttons; the result
        /// gives their messages joined by "|".
        /// </summary>
        public static Func<string> Answer(params string[] buttons)
        {
            List<string> messages = new List<string>();
            Utilities.EZMessageBox last = null;
            Timer t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                Utilities.EZMessageBox box = Application.OpenForms.OfType<Utilities.EZMessageBox>().FirstOrDefault(f => f.Visible && f != last);
                if (box == null) return;
                last = box;
                messages.Add(box.Message);
                if (messages.Count == buttons.Length) t.Stop();
                Get<Button>(box, buttons[messages.Count - 1]).PerformClick();
            };
            t.Start();
            return () => { t.Stop(); return string.Join("|", messages); };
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
