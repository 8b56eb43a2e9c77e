/*
 * Writes the colocalization result into a newly created image document that holds a single scope,
 * named by Filename. initTargetScope builds the scope description, runs the new-stack command and
 * locks the new document. It then targets the document's first image, with channels 0 and 1, and
 * copies the pixel size and channel settings.
 */
using System;

using calnera;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.image;
using calnera.browser.commands;
// using calnera.browser.exception; // a namespace this code base lacks; nothing of it is used

using Colocalization.data;

namespace Colocalization.filter
{
    internal class SaveAsDocumentJob : SaveAsScopeJob
    {
        public SaveAsDocumentJob(SourceRegion region, ColocSelection selection) : base(region, selection)
        {
        }

        public string Filename { get; set; }

        protected override void initTargetScope()
        {
            DocumentReference targetDocument = new DocumentReference();

            StackDescription info = new StackDescription();
            // On a fresh job m_targetDocument is still unset at this point, so createScopeInfo
            // skips its name-collision check.
            ScopeDescription scopeInfo = createScopeInfo();
            
            info.Scopes.Add(scopeInfo);

            var command = BrowserUI.CommandFactory.getNewStackCommand(targetDocument, null, Filename, info);
            if (!Browser.ExecuteCommand(command) || targetDocument.Document == null)
                throw new Exception("Unable to create colocalization document");

            AcquireDocumentLock(targetDocument.Document, false);

            m_targetDocument = targetDocument.Document;
            m_targetScope = m_targetDocument.ImageContainer.GetImageAt(0);
            m_targetChannel1 = 0;
            m_targetChannel2 = 1;

            copyScopeSettings();
        }
    }
}
