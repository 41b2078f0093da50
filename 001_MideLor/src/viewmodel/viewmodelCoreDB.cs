using System.Collections.Generic;
using System.ComponentModel;
using MideLor.debug;
using MideLor.helper;

namespace MideLor.viewmodel
{
    /// <summary>
    /// State of the local database (CoreDB.CoreDB_Property). Every change is raised with the
    /// property name, e.g. CoreRun waits for "DB_Is_Perfect" before it writes stats.
    /// </summary>
    public class viewmodelCoreDB : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            CoreLog.debug("viewmodelCoreDB OnPropertyChanged " + e.PropertyName);

            PropertyChanged?.Invoke(this, e);
        }

        protected void SetPropertyField<T>(string propertyName, ref T field, T newValue)
        {
            // Set new Value if changed
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Initialize

        private bool initialize_Start;
        public bool Initialize_Start
        {
            get { return initialize_Start; }
            set { SetPropertyField(nameof(Initialize_Start), ref initialize_Start, value); }
        }

        private bool initialize_Finish;
        public bool Initialize_Finish
        {
            get { return initialize_Finish; }
            set { SetPropertyField(nameof(Initialize_Finish), ref initialize_Finish, value); }
        }

        #endregion

        #region DB State

        private bool dB_Fresh_Created;
        public bool DB_Fresh_Created
        {
            get { return dB_Fresh_Created; }
            set { SetPropertyField(nameof(DB_Fresh_Created), ref dB_Fresh_Created, value); }
        }

        private bool dB_Renewed;
        public bool DB_Renewed
        {
            get { return dB_Renewed; }
            set { SetPropertyField(nameof(DB_Renewed), ref dB_Renewed, value); }
        }

        private bool dB_Is_Filled;
        public bool DB_Is_Filled
        {
            get { return dB_Is_Filled; }
            set { SetPropertyField(nameof(DB_Is_Filled), ref dB_Is_Filled, value); }
        }

        private bool dB_Is_Perfect;
        /// <summary>
        /// True once all tables exist and the database can be used.
        /// </summary>
        public bool DB_Is_Perfect
        {
            get { return dB_Is_Perfect; }
            set { SetPropertyField(nameof(DB_Is_Perfect), ref dB_Is_Perfect, value); }
        }

        private bool dB_Repaired;
        /// <summary>
        /// Raised on every set, also when it was true already: each repair closes the repair
        /// layer that waits for it.
        /// </summary>
        public bool DB_Repaired
        {
            get { return dB_Repaired; }
            set
            {
                dB_Repaired = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DB_Repaired)));
            }
        }

        #endregion

        #region Layer

        /// <summary>
        /// The layers CoreDB has opened; each is shown at most once while it is set.
        /// </summary>
        private LayerPage layer_Refresh;
        public LayerPage Layer_Refresh
        {
            get { return layer_Refresh; }
            set { SetPropertyField(nameof(Layer_Refresh), ref layer_Refresh, value); }
        }

        private LayerPage layer_Initial;
        public LayerPage Layer_Initial
        {
            get { return layer_Initial; }
            set { SetPropertyField(nameof(Layer_Initial), ref layer_Initial, value); }
        }

        private LayerPage layer_Repaired;
        public LayerPage Layer_Repaired
        {
            get { return layer_Repaired; }
            set { SetPropertyField(nameof(Layer_Repaired), ref layer_Repaired, value); }
        }

        #endregion
    }
}
