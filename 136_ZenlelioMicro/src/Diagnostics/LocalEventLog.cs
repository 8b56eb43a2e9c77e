using System;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Diagnostics
{
    public enum LocalEventType
    {
        Information,
        Warning,
        Error,
    }

    public enum UserInformationType
    {
        Information,
        Warning,
        Error,
    }

    /// <summary>
    /// A message meant for the user, such as a failed read of part of a file.
    /// </summary>
    public class UserInformation
    {
        public UserInformation(UserInformationType type, string text)
        {
            Type = type;
            Text = text;
            Time = DateTime.Now;
        }

        public UserInformationType Type { get; }

        public string Text { get; }

        public DateTime Time { get; }

        public override string ToString() => $"{Type}: {Text}";
    }

    /// <summary>
    /// The event log of the application on this machine.
    /// </summary>
    public interface ILocalEventLogService : IService
    {
        void Add(UserInformation information);

        /// <summary>Adds a message or an exception under the given type.</summary>
        void Add(LocalEventType type, object messageOrException);
    }
}
