using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace X2Sdk.Models
{
    /// <summary>
    /// Identifies a measurement and contains the identifiers of its measurements.
    /// </summary>
    public class MeasurementSession : IEnumerable<string>
    {
        /// <summary>
        /// Gets the unquie instance id.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the sensor key.
        /// </summary>
        public string SensorKey { get; private set; }

        /// <summary>
        /// Gets the sensor name that performed this measurement.
        /// </summary>
        public string SensorName { get; private set; }

        /// <summary>
        /// Gets the universal start date of this measurement.
        /// </summary>
        public DateTime StartDate { get; private set; }

        /// <summary>
        /// Gets the universal stop date of this measurement.
        /// </summary>
        public DateTime StopDate { get; private set; }

        /// <summary>
        /// Gets the measurements representing this session.
        /// </summary>
        public ReadOnlyCollection<string> Measurements { get; private set; }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="id">The unique instance id.</param>
        /// <param name="sensorKey">The sensor key.</param>
        /// <param name="sensorName">The name of the sensor that contains this measurement.</param>
        /// <param name="startDate">The universal start date of this measurement.</param>
        /// <param name="stopDate">The universal stop date of this measurement.</param>
        /// <param name="measurements">The measurements representing the measurement session.</param>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="id"/> is null or parameter <paramref name="sensorKey"/> is null or parameter <paramref name="sensorName"/> is null or parameter <paramref name="measurements"/> contains null or parameter <paramref name="measurements"/> is null.</exception>
        internal MeasurementSession(string id, string sensorKey, string sensorName, DateTime startDate, DateTime stopDate, Collection<string> measurements)
        {
            // The start and stop dates are not checked against each other, so StopDate may come
            // before StartDate.
            if (id == null) throw new ArgumentNullException("id");
            if (sensorKey == null) throw new ArgumentNullException("sensorKey");
            if (sensorName == null) throw new ArgumentNullException("sensorName");
            // The measurement ids may repeat and may be empty, but none may be null.
            if (measurements == null || measurements.Contains(null)) throw new ArgumentNullException("measurements");

            Id = id;
            SensorKey = sensorKey;
            SensorName = sensorName;
            StartDate = startDate;
            StopDate = stopDate;
            // The wrapper shares the caller's collection, so later changes to measurements show
            // through this instance.
            Measurements = new ReadOnlyCollection<string>(measurements);
        }

        /// <summary>
        /// Returns an enumerator that iterates though the measurements.
        /// </summary>
        /// <returns>An <see cref="IEnumerator{T}"/> object that can be used to iterate through the collection.</returns>
        public IEnumerator<string> GetEnumerator()
        {
            return Measurements.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates a collection.
        /// </summary>
        /// <returns>An <see cref="System.Collections.IEnumerator"/> object that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <param name="obj">The object to compare against the current instance.</param>
        /// <returns>
        /// An integer <c>(</c> <c>true: != 0, false: = 0</c> <c>)</c> that indicates whether the current instance differs or is identical to <paramref name="obj"/>.
        /// </returns>
        public override bool Equals(object obj)
        {
            MeasurementSession other = obj as MeasurementSession;
            if (other == null) return false;

            // The dates are compared with DateTime.Equals, which looks at ticks only and ignores
            // DateTimeKind.
            var a = other.Id == Id;
            var b = other.SensorKey == SensorKey;
            var c = other.SensorName == SensorName;
            var d = other.StartDate.Equals(StartDate);
            var e = other.StopDate.Equals(StopDate);
            // The measurement ids must match in the same order.
            var f = other.Measurements.SequenceEqual(Measurements);

            return a && b && c && d && e && f;
        }

        /// <summary>
        /// Computes the hash code for the current instance.
        /// </summary>
        /// <returns>
        /// An integer that is a hash code for the current instance of this object.
        /// </returns>
        public override int GetHashCode()
        {
            // Equal sessions share the same Id, so hashing the Id alone is consistent with Equals.
            return Id.GetHashCode();
        }
    }
}
