/*
 * Holds a DataObjectItem together with a Process, which starts out null.
 */
using System.Windows.Forms;
using System.Diagnostics;
using static Utilities.DataObjectEx;

namespace Utilities
{
    public class MyProcessInfo 
    {
        public DataObjectItem item;
        public Process process = null;
    }
}
