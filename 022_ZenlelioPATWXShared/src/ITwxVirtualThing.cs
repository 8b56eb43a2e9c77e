/*
 * Abstraction over a bound remote thing. The upload code uses it to send files and to learn their
 * outcomes from FileTransferStateChanged. It also maps local folders to virtual directory names
 * and reaches the client to invoke services. Its other members cover properties, services,
 * scanning and subscriptions.
 */
using System;
using System.Collections.Generic;
using com.quararex.common.processors;
using com.quararex.communications.client;
using com.quararex.communications.client.things.filetransfer;
using com.quararex.messagestore;
using com.quararex.metadata;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using com.quararex.types.properties;
using com.quararex.types.properties.collections;

namespace Zenlelio.PA.TWX.Shared
{
    public interface ITwxVirtualThing
    {
        /// <summary>
        /// FileUploadWorker matches these events to its own transfer by TransferId and acts on the
        /// VALIDATED, CANCELED and ERROR states.
        /// </summary>
        event EventHandler<FileTransferEventArgs> FileTransferStateChanged;

        /// <summary>
        /// Returns the transfer id that later state events carry; timeout is in milliseconds.
        /// </summary>
        string SendFile(
            string sourcePath, 
            string sourceFile,
            string targetRepo, 
            string targetPath, 
            string targetFile,
            uint timeout, 
            bool async);
        MessageStoreConfiguration getMessageStoreConfiguration();
        String getIdentifier();
        ConnectedThingClient getClient();
        IConnectedClientProxy getClientProxy();
        String getBindingName();
        PropertyCollection getProperties();
        void setProperty(string name, com.quararex.types.properties.Property prop);
        void setProperty(string name, object value);
        void setPropertyValue(string name, IPrimitiveType value);
        void setPropertyVTQ(string name, VTQ value, bool forceChange);
        Property getProperty(string name);
        bool isEnabled();
        String getName();
        ThingShapeDefinition getThingShape();
        ReflectionProcessor getServiceProcessor(string serviceName);
        InfoTable processServiceRequest(ServiceDefinition serviceDefinition, ValueCollection parameters);
        void synchronizeState();
        void processScanRequest();
        void updateSubscribedEvents(int timeout);
        void updateSubscribedProperties(int timeout);

        void defineProperty(string name, string description, BaseTypes baseType, AspectCollection aspects);

        bool isBound();
        /// <summary>
        /// Pairs of virtual directory name (Key) and local path (Value); the worker replaces each
        /// Value in a source path with its Key.
        /// </summary>
        List<KeyValuePair<string, string>> ListVirtualDirs();
        /// <summary>
        /// FileUploadWorker treats an ArgumentException from this call as the name being already
        /// mapped.
        /// </summary>
        void AddVirtualDirectory(string directoryName, string directoryPath);
    }
}
