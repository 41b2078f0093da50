/*
 * Keeps a list of Case items and the one currently selected, and tells subscribers whenever either
 * property is set to a different object.
 */
using EVTEREX;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EVTEREX.ic_viewmodel
{
    public class viewmodelChild_Case : INotifyPropertyChanged
    {
        // Case 리스트
        private List<Case> caseList;
        public List<Case> CaseList
        {
            get => caseList;
            set
            {
                // The object casts force a reference comparison, so assigning the same list again
                // raises nothing, and adding to or removing from the existing list is never
                // announced.
                if ((object)caseList != (object)value)
                {
                    caseList = value;
                    OnPropertyChanged(nameof(CaseList));
                }
            }
        }

        // 선택된 Case
        private Case selectedCase;
        public Case SelectedCase
        {
            get => selectedCase;
            set
            {
                // Same reference check as CaseList, so setting null twice notifies only once.
                if ((object)selectedCase != (object)value)
                {
                    selectedCase = value;
                    OnPropertyChanged(nameof(SelectedCase));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
