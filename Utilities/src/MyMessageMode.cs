/*
 * Defines the button sets a message dialog can offer, including yes-to-all.
 */
using System.Windows.Forms;

namespace Utilities
{
    public enum MyMessageMode
    {
        mode_ok,
        mode_yesno,
        mode_okcancel,
        mode_yesnocancel,
        mode_yesyesallnocancel
    }
}
