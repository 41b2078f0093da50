/*
 * A LayerPage whose constructor logs its start, builds its XAML-defined content, and reports any
 * build exception to CoreExceptionHandler instead of throwing.
 */
using MideLor.debug;
using MideLor.helper;
using MideLor.render;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.layer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class layerDB_Is_Initaling_Right_Now : LayerPage
    {
        public layerDB_Is_Initaling_Right_Now()
        {
            CoreLog.debug("layerDB_Is_Initaling_Right_Now start",false);
            // If InitializeComponent fails, the page is still constructed, possibly with
            // incomplete content.
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }
    }
}
