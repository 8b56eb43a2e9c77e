using System.ComponentModel;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Defines a simple model for a property
    /// </summary>
    public class ValidationPropertyModel : PropertyChangedModel
    {

        private ValidationMessage m_message;

        /// <summary>
        /// Instantiates a new message model associated to the given property in the given parent model.
        /// </summary>
        /// <remarks>
        /// Calling this constructor will subscribe to the corresponding even handler and must be cleared out by calling <see cref="Disconnect"/> before losing the reference to this.
        /// </remarks>
        /// <param name="model"></param>
        /// <param name="propertyName"></param>
        public ValidationPropertyModel(IValidationModel model, string propertyName)
        {
            Model = model;
            // Null is normalised to "" to match how ValidationModel keys its messages. Without
            // this, model-level events would never match.
            PropertyName = propertyName ?? string.Empty;
            Message = Model.GetMessage(PropertyName);

            // The parent's event keeps this instance alive until Disconnect removes the handler.
            Model.MessageChanged += OnModelMessageChanged;
        }

        /// <summary>
        /// The name of the property this message belongs to
        /// </summary>
        public string PropertyName { get; }

        /// <summary>
        /// The final message or null if no message needs to be shown
        /// </summary>
        public ValidationMessage Message
        {
            get => m_message;
            private set
            {
                SetProperty(ref m_message, value);
            }
        }

        /// <summary>
        /// The parent model of this instance
        /// </summary>
        public IValidationModel Model { get; }

        /// <summary>
        /// Disconnect from <see cref="Model"/>. Call this before loosing reference.
        /// </summary>
        public void Disconnect()
        {
            Model.MessageChanged -= OnModelMessageChanged;
        }

        private void OnModelMessageChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events for other properties are ignored.
            if (e.PropertyName == PropertyName)
            {
                Message = Model.GetMessage(PropertyName);
            }
        }

    }
}
