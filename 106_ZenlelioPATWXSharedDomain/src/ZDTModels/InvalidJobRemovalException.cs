/*
 * Thrown by ApplicationQueue.RemoveFromQueue when the given job is not at the head.
 */
using System;

namespace Zenlelio.PA.TWX.Shared.Domain.ZDTModels
{
    public class InvalidJobRemovalException : Exception
    {
        public InvalidJobRemovalException(string message) : base(message)
        {
        }
    }
}
