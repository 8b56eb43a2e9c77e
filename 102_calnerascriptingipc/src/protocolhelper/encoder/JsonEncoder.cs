using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using calnera.scripting.ipc.protocolhelper.contracts;

namespace calnera.scripting.ipc.protocolhelper.encoder
{
	/// <summary>
	/// This is the default implementation of value encoder
	/// It encodes using JSON
	/// </summary>
	public class JsonEncoder : IValueEncoder
	{
		/// <summary>
		/// You may optionally pass on a array of types.
		/// On DESERIALIZING, it will first attempt to just honour the target type,
		/// but if it can't it will try using converters for the given types.
		/// 
		/// So if you're planning to call a method "Foo::Bar(something)" and you know
		/// you're passing "something" as an System.Drawing.Rectangle, you should pass
		/// typeof(System.Drawing.Rectangle) here, otherwise json.NET will create just a dictionary
		/// with X, Y, Width and Height.
		/// 
		/// However, this will fail if the deserialization target isn't one of those types.
		/// 
		/// On SERIALIZING, it will NOT honour this. We don't know what we'll serialize.
		/// We shouldn't honour your system.drawing.rectangle in Serialize as well, because
		/// the receiver then might not be able to honour this type if it's not something
		/// where the type doesn't matter or the decoder gets the type passed.
		/// 
		/// Example: you pass one System.Drawing.Rectangle into your call.
		///				Now JsonTextWriter::WriteJson is called for Rectangle and your JsonEncoder.
		///				If we'd honour the type for the serializer the Rectangle JsonConverter wouldn't be used.
		///				No encoding for JSON would be sent.
		///				On the other end, we'd try to decode for the types passed and - since we had disabled ObjectCreationHandling
		///				and type converter conversion - we'd just create a system.drawing.rectangle, but not fill it.
		/// </summary>
		/// <param name="disableTypeConvertersFor"></param>
		public JsonEncoder(Type[] disableTypeConvertersFor = null)
		{
			// The resolver is also reused by Decode when type hints are given, so both paths treat
			// these types alike.
			if (disableTypeConvertersFor != null)
			{
				ourContractResolver = new NoTypeConverterContractResolver(disableTypeConvertersFor);
			}
			else
			{
				ourContractResolver = new DefaultContractResolver();
			}

			serializer = JsonSerializer.Create(new JsonSerializerSettings()
			{
				ContractResolver = ourContractResolver
			});
		}

		/// <summary>
		/// The bytes must be UTF-8 JSON; only the Count bytes from Offset are read, not the whole
		/// backing array.
		/// </summary>
		public T Decode<T>(ArraySegment<byte> data, Type[] parameterTypeHints)
		{
			using (var ms = new MemoryStream(data.Array, data.Offset, data.Count, writable: false))
			{
				using (var stringReader = new StreamReader(ms, Encoding.UTF8))
				{
					using (JsonTextReader jsonReader = new JsonTextReader(stringReader))
					{
						// With hints a fresh serializer is built per call, because
						// ParameterInfoArrayConverter keeps state and must not be shared.
						if (parameterTypeHints != null)
						{
							JsonSerializerSettings settings = new JsonSerializerSettings
							{
								Converters = new List<JsonConverter> { new ParameterInfoArrayConverter(parameterTypeHints) },
								ContractResolver = ourContractResolver
							};
							JsonSerializer serializer = JsonSerializer.Create(settings);
							return serializer.Deserialize<T>(jsonReader);
						}
						else
						{
							return serializer.Deserialize<T>(jsonReader);
						}
					}
				}
			}
		}

		public byte[] Encode<T>(T t)
		{
			using (var ms = new MemoryStream())
			{
				// No BOM is written, so the payload starts directly with JSON text for the
				// receiver.
				using (var stringWriter = new StreamWriter(ms, utf8WithoutBOM))
				{
					using (JsonTextWriter jsonWriter = new JsonTextWriter(stringWriter))
					{
						serializer.Serialize(jsonWriter, t);
					}
				}
				// ToArray runs after the writers are disposed, which flushes buffered text into
				// the stream first.
				return ms.ToArray();
			}
		}

		private static readonly Encoding utf8WithoutBOM = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
		private readonly IContractResolver ourContractResolver;
		private readonly JsonSerializer serializer;

		/// <summary>
		/// Decodes the outermost JSON array element by element, using the hinted type at each
		/// position.
		/// </summary>
		private class ParameterInfoArrayConverter : JsonConverter
		{
			public Type[] ExpectedParameterTypes;
			private bool isParsingAlready;

			public ParameterInfoArrayConverter(Type[] expectedParameters)
			{
				ExpectedParameterTypes = expectedParameters;
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				// Set before nested deserializing so CanConvert declines inner arrays and they go
				// through normal handling.
				isParsingAlready = true;

				JToken jsonData = JToken.Load(reader);

				List<object> list = new List<object>();
				int i = 0;
				foreach (JToken child in jsonData.Children())
				{
					// Elements past the hinted count are deserialized without a target type,
					// giving plain JSON.NET values.
					if (i < ExpectedParameterTypes.Length)
					{
						list.Add(serializer.Deserialize(child.CreateReader(), ExpectedParameterTypes[i]));
					}
					else
					{
						list.Add(serializer.Deserialize(child.CreateReader()));
					}
					i++;
				}

				return list.ToArray();
			}

			public override bool CanConvert(Type objectType)
			{
				//called for nested objects.
				if (isParsingAlready)
				{
					return false;
				}
				if (objectType.IsArray)
				{
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Forces an object contract for listed types, so JSON.NET reads their members instead of
		/// using a converter.
		/// </summary>
		private class NoTypeConverterContractResolver : DefaultContractResolver
		{
			private readonly Type[] disableTypeConvertersFor;

			public NoTypeConverterContractResolver(Type[] disableTypeConvertersFor)
			{
				this.disableTypeConvertersFor = disableTypeConvertersFor;
			}

			protected override JsonContract CreateContract(Type objectType)
			{
				// Matches subclasses too, since IsAssignableFrom accepts any type derived from a
				// listed one.
				if (disableTypeConvertersFor.Any(t => t.IsAssignableFrom(objectType)))
				{
					// apparently we need something from this type, usually we need its property field. We don't want
					// Json sensing that we have an Array and converting it into something else!
					JsonObjectContract contract = base.CreateObjectContract(objectType);
					contract.Converter = null;
					return contract;
				}

				return base.CreateContract(objectType);
			}
		}
	}
}
