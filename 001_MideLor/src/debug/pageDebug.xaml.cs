/*
 * Builds a compiled-XAML debug page bound to the shared debug page model, handing any failure
 * while fetching that model to the exception handler.
 */
using System;
using MideLor.helper;
using Forms9Patch;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MideLor.pagemodel;
using MideLor.render;

namespace MideLor.debug
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageDebug : ContentPage
    {
        public pageDebug()
        {
            InitializeComponent();

            // If this throws, the page keeps no binding context and its bindings show nothing.
            try {this.BindingContext = Pagemodel_CoreHolder.Pagemodel_Debug_Instance;}
            catch (Exception Ex)
            {
                CoreExceptionHandler.SentryMideLorException(Ex);
            }            
        }
        
    }
}
