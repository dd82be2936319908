/*
 * Describes one session measurement as seen by the view and export code: identity, number, type,
 * error details, time, scaled and unscaled values, waveforms, metadata, settings and context. Only
 * Tagged, Comment, IsFocused and IsFetchingWaveform are settable, and every other member is
 * read-only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Seldanor.View.Domain.Session
{
    public interface IMeasurement: INotifyPropertyChanged
    {
        bool Tagged { get; set; }

        string Comment { get; set; }
        bool HasComment { get; }

        int Number { get; }
        string Id { get;  }

        MeasurementType Type { get; }

        string ErrorName { get; }
        string ErrorValue { get; }
        string DisplayError { get; }
        bool HasError { get; }

        DateTime DateTime { get; }
        List<MeasurementValue> ScaledValues { get; }
        List<MeasurementValue> UnscaledValues { get; }
        string DetectorKey { get; }
        string DetectorName { get;  }

        List<Waveform> Waveforms { get; }
        Metadata DebugMetadata { get; }
        Metadata Metadata { get; }
        List<KeyValuePair<string, string>> Settings { get; }
        MeasurementContext MeasurementContext { get; }

        bool IsFocused {get; set;}

        //This property is used when the waveform is fetched
        bool IsFetchingWaveform { get; set; }



    }
}
