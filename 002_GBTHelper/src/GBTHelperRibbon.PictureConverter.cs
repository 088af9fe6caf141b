/*
 * Converts a System.Drawing.Image into the COM IPictureDisp used for Office ribbon images,
 * returning null for a null image.
 */
using System.Windows.Forms;
using GBTHelper.Core;
using GBTHelper.Rules;
using GBTHelper.Ui;
using GBTHelper.Update;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;
using Microsoft.Office.Tools.Ribbon;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace GBTHelper
{
    public partial class GBTHelperRibbon : IRibbonExtensibility
    {
    }

    /// <summary>
    /// Derives from AxHost only to reach its protected static GetIPictureDispFromPicture; the
    /// private constructor keeps the class from being instantiated.
    /// </summary>
    internal sealed class PictureConverter : System.Windows.Forms.AxHost
    {
        private PictureConverter() : base("00000000-0000-0000-0000-000000000000") { }
        public static stdole.IPictureDisp ToPictureDisp(System.Drawing.Image image)
        {
            if (image == null) return null;
            return (stdole.IPictureDisp)System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
        }
    }
}
