/*
 * Fills a debug page with the value stored under the "MideLor" key, lists every other entry from
 * CoreMaster.GetAllAssembly as "key: value" lines, then binds the shared debug page model.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;

namespace MideLor.debug
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageDebug_Version
    {
        public pageDebug_Version()
        {
            // Must run first, because it creates the labels assigned below.
            InitializeComponent();

            try {

                string Assambly_List = "";

                var Assambles = CoreMaster.GetAllAssembly();
                foreach(KeyValuePair<string,string> v in Assambles)
                {
                    if (v.Key != "MideLor")
                    {
                        Assambly_List = Assambly_List + v.Key + ": " + v.Value + "\n";
                    }
                }

                // Throws if no "MideLor" key exists; the catch then reports it and leaves both
                // fields empty.
                MideLor_Version.Text = Assambles["MideLor"];
                Assamblies.Text = Assambly_List;

                // Assigned last, so any earlier exception leaves the page without a binding
                // context.
                BindingContext = pagemodel.Pagemodel_CoreHolder.Pagemodel_Debug_Instance;
            }
            catch(Exception ex)
            {
                // The exception is passed on here and not rethrown, so construction still
                // completes.
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }
    }
}
