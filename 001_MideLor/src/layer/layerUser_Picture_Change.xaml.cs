using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MideLor.debug;
using MideLor.helper;
using MideLor.pagemodel;

namespace MideLor.layer
{
    /// <summary>
    /// Lets the user take a new picture, pick one from the gallery or go back to the default
    /// picture. The shared picture model does the work and closes this layer through
    /// Page_For_Picture once a picture is set.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class layerUser_Picture_Change : LayerPage
    {
        public layerUser_Picture_Change()
        {
            CoreLog.debug("layerUser_Picture_Change start", false);
            try
            {
                InitializeComponent();
                Pagemodel_CoreHolder.Pagemodel_User_Picture_Change_Instance.Page_For_Picture = this;
                BindingContext = Pagemodel_CoreHolder.Pagemodel_User_Picture_Change_Instance;
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// The close label; the model no longer closes a layer that is gone.
        /// </summary>
        void OnTapped(object sender, EventArgs e)
        {
            CoreLog.debug("layerUser_Picture_Change click on " + sender?.ToString(), false);
            if (Pagemodel_CoreHolder.Pagemodel_User_Picture_Change_Instance.Page_For_Picture == this)
            {
                Pagemodel_CoreHolder.Pagemodel_User_Picture_Change_Instance.Page_For_Picture = null;
            }
            CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
        }
    }
}
