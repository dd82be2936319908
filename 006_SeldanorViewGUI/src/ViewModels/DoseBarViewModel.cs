using System;
using System.Collections.Specialized;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.GUI.Utilities;

namespace Seldanor.View.GUI.ViewModels
{
    /// <summary>
    /// A view model that handles updates to the dose bar UI control
    /// </summary>
    public class DoseBarViewModel : ViewModelBase, IDisposable
    {
        private bool isEnabled;

        public Guid ID = Guid.NewGuid();

        /// <summary>
        /// Zero readings give bindings a value before the first dose bar event.
        /// </summary>
        private DoseBarInfo doseBarInfo = new DoseBarInfo(0.0f, 0.0f, false);
        private IInstrumentController myInstrumentController;

        /// <summary>
        /// Stored in the field directly, bypassing the property setter, so no instrument events are
        /// subscribed here. Subscription happens only when InstrumentController is assigned.
        /// </summary>
        public DoseBarViewModel(IInstrumentController instrumentController)
        {
            if (instrumentController == null) return;
            this.myInstrumentController = instrumentController;
        }

        /// <summary>
        /// Gets or sets the instrument controller.
        /// </summary>
        /// <value>The instrument controller.</value>
        public IInstrumentController InstrumentController
        {
            get
            {
                return myInstrumentController;
            }
            set
            {
                // Handlers are removed from the old controller before it is replaced, so it stops
                // updating this bar.
                if (myInstrumentController != null)
                {
                    myInstrumentController.DoseBarChanged -= InstrumentControllerOnDoseBarChanged;
                    myInstrumentController.ProbeStatus.CollectionChanged -= ProbeStatusOnCollectionChanged;
                    myInstrumentController.SurveyModeChanged -= InstrumentControllerOnSurveyModeChanged;
                }

                myInstrumentController = value;

                if (myInstrumentController != null)
                {
                    myInstrumentController.DoseBarChanged += InstrumentControllerOnDoseBarChanged;
                    myInstrumentController.ProbeStatus.CollectionChanged += ProbeStatusOnCollectionChanged;
                    myInstrumentController.SurveyModeChanged += InstrumentControllerOnSurveyModeChanged;
                    // The controller may already be in a survey before subscription, so its
                    // current survey mode is applied straight away rather than waiting for the
                    // next event.
                    UpdateForMissedInstrumentEvents();
                }

                this.OnPropertyChanged("InstrumentController");
                // IsVisible is computed, so its change has to be raised by hand.
                this.OnPropertyChanged("IsVisible");
            }
        }

        private void UpdateForMissedInstrumentEvents()
        {
            if (myInstrumentController == null) return;
            // When not connected to a survey, IsEnabled keeps its previous value.
            if (!myInstrumentController.IsConnectedToSurvey) return;
            this.OnPropertyChanged("IsEnabled");
            this.OnPropertyChanged("IsVisible");
            this.InstrumentControllerOnSurveyModeChanged(new SurveyModeChangedArgs(myInstrumentController.CurrentSurveyMode, true));
        }

        /// <summary>
        /// Gets a value indicating whether the dose bar is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsVisible => myInstrumentController != null && myInstrumentController.IsConnectedToSurvey;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                // Raises the change on every assignment, even when the value is the same.
                this.isEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the state of the dose bar.
        /// </summary>
        /// <value>
        /// The state of the dose bar.
        /// </value>
        public DoseBarInfo DoseBarInfo
        {
            get
            {
                return this.doseBarInfo;
            }

            set
            {
                this.doseBarInfo = value;
                this.OnPropertyChanged("DoseBarInfo");
            }
        }

        /// <summary>
        /// Called when the survey mode on an instrument changes (in case of multiple instruments, and equally
        /// when the active instrument changes. We watch for this to know when to enable/disable the dose bar.
        /// </summary>
        /// <param name="surveyModeChangedArgs">Event args for the survey mode change.</param>
        private void InstrumentControllerOnSurveyModeChanged(SurveyModeChangedArgs surveyModeChangedArgs)
        {
            // A null args or null mode compares as not equal, which disables the bar.
            this.IsEnabled = surveyModeChangedArgs?.SurveyMode?.State == SurveyState.SURVEY_STARTED;
        }

        /// <summary>
        /// Called when the probes status collection changes, so that the visibility of the dose bar is re-evaluated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="notifyCollectionChangedEventArgs">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void ProbeStatusOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Visibility depends on IsConnectedToSurvey, which may change along with the probe
            // list.
            this.OnPropertyChanged("IsVisible");
        }

        /// <summary>
        /// Called when the dose bar gets changed from a state update from the instruments, and sets the state of the
        /// dose bar.
        /// </summary>
        /// <param name="doseBarChangedArgs">Event args for the dose bar state change.</param>
        private void InstrumentControllerOnDoseBarChanged(DoseBarChangedArgs doseBarChangedArgs)
        {
            // A null args throws NullReferenceException.
            DoseBarInfo = doseBarChangedArgs.BarInfo;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Going through the setter unsubscribes every handler added by it.
            this.InstrumentController = null;
        }
    }
}
