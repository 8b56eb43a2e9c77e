using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using ContainerApps.Model;
using ContainerApps.Model.API;

namespace ContainerApps.Repository.Serialization.Json;

/// <summary>Provides conversion of types from <see cref = "TInterface" /> and <see cref = "TImplementation" /></summary>
/// <typeparam name="TImplementation">The concrete implementation class for the <see cref = "TInterface" /> interface</typeparam>
/// <typeparam name="TInterface">The type or interface to convert from <see cref = "TImplementation" /></typeparam>
public class InterfaceConverterFactory<TImplementation, TInterface> : JsonConverterFactory
{
    /// <summary>Initializes a new <see cref = "InterfaceConverterFactory{TImplementation, TInterface}" /> instance</summary>
    public InterfaceConverterFactory()
    {
        // The generic arguments are cached as Type objects for building the converter by
        // reflection.
        ImplementationType = typeof(TImplementation);
        InterfaceType = typeof(TInterface);
    }

    /// <summary>Gets the concrete implementation</summary>
    public Type ImplementationType { get; }

    /// <summary>Gets the interface type to convert from</summary>
    public Type InterfaceType { get; }

    /// <summary>Determines whether the converter factory can convert the provided <see cref = "TInterface" /> type</summary>
    /// <param name="typeToConvert">The type to convert</param>
    /// <returns></returns>
    public override bool CanConvert(Type typeToConvert) => typeToConvert == InterfaceType;

    /// <summary>Constructs a new converter that converts the provided <see cref = "TInterface" /> instances to <see cref = "TImplementation" /> instances and vice versa</summary>
    /// <param name="typeToConvert">The type or interface to convert</param>
    /// <param name="options">The <see cref = "System.Text.Json" /> serializer options</param>
    /// <returns>a type suitable to convert instances of type <see cref = "TInterface" /> to and from JSON representation</returns>
    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        // Creates InterfaceConverter<TImplementation, TInterface> by reflection because this
        // factory has no class constraint to name it directly.
        return Activator.CreateInstance(typeof(InterfaceConverter<,>).MakeGenericType(new Type[] { ImplementationType, InterfaceType })) as JsonConverter;
    }
}
