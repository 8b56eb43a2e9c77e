/*
 * Presents a document's image sets (scopes) as a bindable list with a selection and four commands
 * to rename, remove, offset or make an image set the default. SetViewerContext or SetDocument
 * attaches a document, subscribes to its scope events and rebuilds the list. Added or removed
 * scopes trigger a full rebuild, while renames and default changes only swap changed entries in
 * place. The selection is kept in step with the viewer's stack view model both ways: picking an
 * entry sets the viewer's scope, and a rebuild selects the entry for the viewer's active scope.
 */
using calnera;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.image;
using calnera.browser.labelprovider;
using static calnera.BrowserUI;
using calnera.ImageAbstraction;
using calnera.infoview;
using infoview.commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using metadataviewer.model;
using calnera.browser.labelprovider;
using Vision.Wpf.Controls;
using ScopeDescriptor = calnera.browser.labelprovider.ScopeDescriptor;
namespace metadataviewer.dialogs
{
class DocumentViewModel : PropertyChangedSource
{
  public IList<ScopeDescriptor> Imagesets
  {
    get { return m_scopes; }
  }

  public ScopeDescriptor SelectedImageset
  {
    get => m_selectedScope;
    set
    {
      // Setting the same descriptor again does nothing, so the viewer is not re-scoped and no
      // change notification is raised.
      if (m_selectedScope != value)
      {
        m_selectedScope = value;
        OnSelectedScopeChanged();
      }
    }
  }

  /// <summary>
  /// An ObservableCollection, so controls bound to Imagesets see the Clear, Add and replace
  /// operations made by UpdateScopes and RefreshScopes.
  /// </summary>
  protected IList<ScopeDescriptor> m_scopes = new ObservableCollection<ScopeDescriptor>();
  protected Document m_document;
  protected ViewerContext m_viewerContext;
  protected ScopeDescriptor m_selectedScope;

  public ICommand RenameScopeCmd { get; private set; }

  public ICommand RemoveScopeCmd { get; private set; }

  public ICommand ScopeOffsetCmd { get; private set; }

  public ICommand DefaultScopeCmd { get; private set; }

  public DocumentViewModel()
  {
    CreateCommands();
  }

  /// <summary>
  /// A null context gives null to SetDocument through the null-conditional call, which detaches the
  /// current document.
  /// </summary>
  public virtual void SetViewerContext(ViewerContext viewerContext)
  {
    m_viewerContext = viewerContext;
    SetDocument(viewerContext?.getDocument());
  }

  public virtual void SetDocument(Document document)
  {
    // Handlers come off the previous document before the new one is wired, so a swapped-out
    // document no longer updates this list, and setting the same document again does not add a
    // second set of handlers.
    if (m_document != null)
    {
      m_document.DefaultScopeChanged -= HandleDefaultScopeChanged;
      m_document.ScopeAdded -= HandleScopeAddedRemoved;
      m_document.ScopeRemoved -= HandleScopeAddedRemoved;
      m_document.ScopeRenamed -= HandleScopeRenamed;
    }
    m_document = document;
    if (m_document != null)
    {
      m_document.DefaultScopeChanged += HandleDefaultScopeChanged;
      m_document.ScopeAdded += HandleScopeAddedRemoved;
      m_document.ScopeRemoved += HandleScopeAddedRemoved;
      m_document.ScopeRenamed += HandleScopeRenamed;
    }
    // Runs even when the document is null, which empties the list and the selection.
    UpdateScopes();
  }

  public bool IsModificationAllowed(Modifications modification)
  {
    // Without a document every modification is refused, so all commands are disabled.
    return m_document != null && m_document.ImageContainer.IsModificationAllowed(modification);
  }

  private void CreateCommands()
  {
    RenameScopeCmd = new RelayCommand(RenameScope,CanModifyStructure);
    RemoveScopeCmd = new RelayCommand(RemoveScope,CanRemoveScope);
    ScopeOffsetCmd = new RelayCommand(SetScopeOffset, CanModifyOffset);
    DefaultScopeCmd = new RelayCommand(SetDefaultScope,CanModifyStructure);
  }

  protected bool CanRemoveScope(object parameter)
  {
    // Needs more than one entry in the list, so the last remaining image set cannot be removed.
    return SelectedImageset != null && m_scopes.Count > 1 && IsModificationAllowed(Modifications.Structure);
  }

  protected bool CanModifyScopeMetadata(object parameter)
  {
    return SelectedImageset != null && IsModificationAllowed(Modifications.Metadata);
  }

  protected bool CanModifyOffset(object parameter)
  {
    return SelectedImageset != null && IsModificationAllowed(Modifications.OffsetXY);
  }

  private bool CanModifyStructure(object parameter)
  {
    // Passes all the flags combined in one call, leaving it to the image container to judge that
    // combination.
    return SelectedImageset != null && IsModificationAllowed(Modifications.AddImageSet | Modifications.SizeS | Modifications.Metadata | Modifications.SizeZ | Modifications.SizeT);
  }

  private void RenameScope(object parameter)
  {
    if (m_selectedScope == null)
    {
      return;
    }

    var imageset = m_document.ImageContainer.GetImage(SelectedImageset.ScopeId);

    var renameDialog = new calnera.browser.RenameDialog();
    // The dialog starts with the image set's undecorated label; unless it is confirmed with OK
    // nothing is renamed.
    renameDialog.Name = ScopeLabelProvider.GetLabelUndecorated(imageset);
    renameDialog.WhatToRename = "Imageset";
    if (WindowManager.showDialog(renameDialog) != DialogResult.OK)
    {
      return;
    }
  
    Browser.ExecuteCommand(new RenameScopeCommand(m_document, imageset, renameDialog.Name));
  }

  private void RemoveScope(object parameter)
  {
    if (m_document == null || m_selectedScope == null)
    {
      return;
    }
    // Deletion goes ahead only on a Yes answer; any other answer leaves the document untouched.
    if (System.Windows.MessageBox.Show("Are you sure you want to delete the selected image set?", "Delete Image Set", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
    {
      return;
    }

    var imageset = m_document.ImageContainer.GetImage(m_selectedScope.ScopeId);

    Browser.ExecuteCommand(BrowserUI.CommandFactory.getDeleteScopeCommand(m_document, imageset));
  }

  private void SetScopeOffset(object parameter)
  {
    if (m_selectedScope == null)
    {
      return;
    }

    var imageset = m_document.ImageContainer.GetImage(SelectedImageset.ScopeId);

    EditPlaneOffsetDialog dlg = new EditPlaneOffsetDialog(m_document, imageset);
    if (WindowManager.showDialog(dlg) != DialogResult.OK)
    {
      return;
    }

    var offsetX = dlg.OffsetX;
    var offsetY = dlg.OffsetY;
    // The command gets the scope taken from the image through TryGetScope, plus the X and Y
    // offsets read from the confirmed dialog.
    var command = new EditPlaneOffsetCommand(m_document, imageset.TryGetScope(), offsetX,offsetY);

    m_document.executeCommand(command);
  }

  private void SetDefaultScope(object parameter)
  {
    if (m_selectedScope == null)
    {
      return;
    }
    var imageset = m_document.ImageContainer.GetImage(SelectedImageset.ScopeId);

    var command = new SetDefaultScopeCommand(m_document, imageset);
   
    m_document.executeCommand(command);
  }
   
  protected virtual void OnSelectedScopeChanged()
  {
    var selectedImage = GetSelectedScope();
    // The viewer is re-scoped only when the selected image differs from the stack view model's
    // current scope; a null selection leaves the viewer alone, and the change notification is
    // raised in either case.
    if (selectedImage != null && m_viewerContext.getStackViewModel().getScope() != selectedImage)
    {
      StackViewModelCommands.SetScope(m_viewerContext, selectedImage);
    }

    OnPropertyChanged(nameof(SelectedImageset));
  }

  protected IImage5D GetSelectedScope()
  {
    var id = m_selectedScope?.ScopeId;
    if (m_document != null && id != null)
    {
      return m_document.ImageContainer.GetImage(id);
    }

    return null;
  }

  private void HandleScopeRenamed(object sender, ScopeEventArgs e)
  {
    // Renames keep the same set of scopes, so the list is refreshed in place through
    // BrowserUI.RunUI instead of being rebuilt.
    BrowserUI.RunUI(RefreshScopes);
  }

  private void HandleScopeAddedRemoved(object sender, ScopeEventArgs e)
  {
    // Additions and removals change which entries exist, so the whole list is rebuilt.
    BrowserUI.RunUI(UpdateScopes);
  }

  private void HandleDefaultScopeChanged(object sender,EventArgs e)
  {
    BrowserUI.RunUI(RefreshScopes);
  }

  private void UpdateScopes()
  {
    // The selection is cleared through the setter first, so listeners see it reset before the
    // entries disappear.
    SelectedImageset = null;
    m_scopes.Clear();

    if (m_document == null)
    {
      return;
    }
    
    var scopes = ScopeLabelProvider.GetAllScopeDescriptors(m_document, includeMissing: true);
    foreach (var scope in  scopes)
    {
      m_scopes.Add(scope);
    }

    OnPropertyChanged(nameof(Imagesets));

    // After a rebuild the selection follows the viewer's active scope, matched by id; since that
    // scope is already active, OnSelectedScopeChanged does not set it again, and with no match the
    // selection stays null.
    var activeScope = m_viewerContext.getStackViewModel().getScope();
    if (activeScope != null)
    {
      var activeScopeId = activeScope.Id;
      SelectedImageset = m_scopes.FirstOrDefault(x => x.ScopeId == activeScopeId);
    }
  }

  private void RefreshScopes()
  {
    if (m_document == null)
    {
      return;
    }

    // The id is captured before any entry is replaced, because a replaced descriptor is a
    // different object from the one the selection still holds.
    var selectedId = m_selectedScope?.ScopeId;

    var scopes =ScopeLabelProvider.GetAllScopeDescriptors(m_document, includeMissing: true);
    // Entries are compared by position with the fresh descriptors, and only those whose ScopeName
    // differs are replaced; renaming the second image set, for example, replaces only index 1 and
    // keeps the other bound items.
    for (int i = 0; i < m_scopes.Count; i++)
    {
      if (m_scopes[i].ScopeName != scopes[i].ScopeName)
      {
        m_scopes[i] = scopes[i];
      }
    }
    
    if (selectedId != null)
    {
      // Re-selects by id so the selection refers to the descriptor that is now in the list.
      SelectedImageset = m_scopes.FirstOrDefault(x => x.ScopeId == selectedId);
    }
  }

}

}
