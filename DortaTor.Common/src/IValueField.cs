using System;
using System.ComponentModel;

namespace DortaTor.Common
{
    /// <summary>
    /// Defines a value field.
    /// </summary>
    /// <typeparam name="TValue">Type of the value the field must return.</typeparam>
    public interface IValueField<TValue>: IDisplayInfo
    {
        /// <summary>
        /// Gets or sets the value of the field.
        /// </summary>
        TValue Value { get; set; }

        /// <summary>
        /// Gets the default value of the field.
        /// </summary>
        TValue DefaultValue { get; }

        /// <summary>
        /// Asserts the value to the underlying hardware resource.
        /// </summary>
        void Assert();

        /// <summary>
        /// Resets the value to <see cref="IValueField{TValue}.DefaultValue"/>.
        /// </summary>
        void Reset();

        /// <summary>
        /// Occurs when the <see cref="IValueField{TValue}.Value"/> is asserted to the underlying hardware resource.
        /// </summary>
        event EventHandler ValueAsserted;

        /// <summary>
        /// Occurs when the <see cref="IValueField{TValue}.Value"/> has changed.
        /// </summary>
        event EventHandler ValueChanged;
    }
}
