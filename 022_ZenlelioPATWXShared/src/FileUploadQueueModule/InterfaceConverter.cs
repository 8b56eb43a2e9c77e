/*
 * Json.NET creation converter that builds a new TConcrete whenever a TInterface value must be
 * deserialized.
 */
using System;
using Newtonsoft.Json.Converters;

namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    public class InterfaceConverter<TInterface, TConcrete> : CustomCreationConverter<TInterface> where TConcrete : TInterface, new()
    {
        public override TInterface Create(Type objectType)
        {
            return new TConcrete();
        }
    }
}
