/*
 * Describes a migration step for serialized pipeline XML. The step lists the stored versions it
 * applies to, and running it reports the version the document has after the step.
 * PipelineMigrationFunc supplies the step as a delegate.
 */
using System;
using System.Xml;
using calnera.analysis.core;

namespace calnera.analysis.xml;

public abstract class PipelineMigration : IPipelineMigration
{
  private Version[] m_matches;

  public abstract void Run(XmlDocument document, SerializationContext serializationContext, out Version newVersion);

  public PipelineMigration(params Version[] matches)
  {
    m_matches = matches;
  }

  /// <summary>
  /// Uses exact Version equality, so new Version(1,0) does not match new Version(1,0,0), because
  /// their Build values are -1 and 0. A null array becomes an empty span, so nothing matches.
  /// </summary>
  public virtual bool Matches(Version version) => m_matches.AsSpan().Contains(version);
}

public class PipelineMigrationFunc : PipelineMigration
{
  Func<XmlDocument, SerializationContext, Version> m_migration;

  public PipelineMigrationFunc(Func<XmlDocument, SerializationContext, Version> migration, params Version[] matches)
    : base(matches)
  {
    m_migration = migration;
  }

  public override void Run(XmlDocument document, SerializationContext serializationContext, out Version newVersion)
  {
    // Whatever version the delegate returns becomes newVersion.
    newVersion = m_migration(document, serializationContext);
  }
}
