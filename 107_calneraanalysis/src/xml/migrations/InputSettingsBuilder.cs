/*
 * Builds a JSON-style array text with one entry per input, each naming either channels or object
 * tags. The values are pasted in unquoted, so they must already be JSON text.
 */
using calnera.analysis.core;
using calnera.ImageAbstraction;
using System.Collections.Generic;

namespace calnera.analysis.xml.migrations
{
  class InputSettings
  {
    public string Channels;
    public string ObjectTags;

    /// <summary>
    /// Channels wins when both fields are set. An empty entry becomes "{}".
    /// </summary>
    public override string ToString()
    {
      if(Channels == null && ObjectTags == null)
      {
        return "{}";
      }
      else if(Channels != null)
      {
        return "{\"Channels\":" + Channels + "}";
      }
      else
      {
        return "{\"ObjectTags\":" + ObjectTags + "}";
      }
    }
  }

  class InputSettingsBuilder
  {
    List<InputSettings> m_settings = new List<InputSettings>();
    /// <summary>
    /// Each call appends exactly one entry, so positions stay aligned with the inputs. An empty
    /// value still adds "{}" and reports an error unless the input may be unconnected.
    /// </summary>
    public void AddChannels(SerializationContext context, string channels, bool mustBeConnected = true)
    {
      if (string.IsNullOrEmpty(channels))
      {
        if (mustBeConnected)
        {
          context.Error("Missing input.");
        }

        m_settings.Add(new InputSettings());
      }
      else
      {
        m_settings.Add(new InputSettings { Channels = channels });
      }
    }

    public void AddObjectTags(SerializationContext context, string objectTags, bool mustBeconnected = true)
    {
      if (string.IsNullOrEmpty(objectTags))
      {
        if (mustBeconnected)
        {
          context.Error("Missing input.");
        }

        m_settings.Add(new InputSettings());
      }
      else
      {
        m_settings.Add(new InputSettings { ObjectTags = objectTags });
      }
    }

    /// <summary>
    /// For example, channels "[1]" followed by an empty, unconnected input gives
    /// [{"Channels":[1]},{}].
    /// </summary>
    public override string ToString()
    {
      return "[" + string.Join(",", m_settings) + "]";
    }
  }
}
