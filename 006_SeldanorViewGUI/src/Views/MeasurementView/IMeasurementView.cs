/*
 * Declares a measurement view's list grid access, key handling, list focus and up/down update
 * event, plus grid-or-list toggle states.
 */
using System;
using System.Windows.Input;

namespace Seldanor.View.GUI.Views.MeasurementView
{
    public interface IMeasurementView
    {
        void GetListGrid(out ListViewDataGrid theListViewDataGrid);
        void OnKeyAny(object sender, KeyEventArgs e);
        event EventHandler<Boolean> UpdateUpDownHandler;
        void SetFocusToList();
        
    }
    public enum ToggleState { Grid, List }
    
}
