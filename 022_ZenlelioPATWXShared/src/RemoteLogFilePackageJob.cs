/*
 * Carries one request for a zipped log package: the platform's file list, a date range, a
 * suggested file name, the client to send through and the requesting thing's name.
 * TwxVirtualThing.RequestServiceLog creates it and passes it to its observers.
 */
using System;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using com.quararex.communications.client;
using com.quararex.common;
using com.quararex.types;
using com.quararex.types.collections;
using NLog;

namespace Zenlelio.PA.TWX.Shared
{
    public class RemoteLogFilePackageJob
    {
        public Guid Id { get; }
        public readonly ConnectedThingClient ConnectedThingClient;
        public InfoTable Paths { get; }
        public DateTime From { get; }
        public DateTime To { get; }
        public string SuggestedFileName { get; }
        public string NameForIdentifier { get; }

        public RemoteLogFilePackageJob(InfoTable paths, DateTime from, DateTime to, string suggestedFileName, ConnectedThingClient connectedThingClient,
            string nameForIdentifier)

        {
            ConnectedThingClient = connectedThingClient;
            NameForIdentifier = nameForIdentifier;
            // Each job gets a new random Id when it is constructed.
            Id = Guid.NewGuid();
            Paths = paths;
            From = from;
            To = to;
            SuggestedFileName = suggestedFileName;
        }
    }
}
