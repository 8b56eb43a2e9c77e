/*
 * Holds the settings for running AI models in containers, each kept in a private field that starts
 * from a static default. Every setter goes through SetProperty. It stores a new value and raises
 * PropertyChanged only when the value differs, so bindings are not notified when the same value is
 * written again. Get obtains the instance from the AnalysisCore preference store. RequestSync
 * raises SyncRequested and leaves any persisting or syncing to its handlers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace calnera.analysis.preferences;

public class AiModelPreferences : INotifyPropertyChanged, ISyncedPreferences
{
    private bool m_useSingleSignOn = UseSingleSignOnDefault;
    /// <summary>
    /// There is no default, so this stays null until a token is assigned.
    /// </summary>
    private string m_accessToken;
    private long m_sharedMemorySize = SharedMemorySizeDefault;
    /// <summary>
    /// This is also null until set, since no default directory exists.
    /// </summary>
    private string m_modelMetadataDirectory;
    private IntermediateFileFormat m_intermediateFileFormat = IntermediateFileFormatDefault;
    private DockerMode m_dockerMode = DockerModeDefault;
    private string m_dockerRemoteUrl = DockerRemoteUrlDefault;
    private int m_containerPort = ContainerPortDefault;
    private int m_staticContainerPort = StaticContainerPortDefault;
    /// <summary>
    /// Unlike the other defaults, this is a settable static field. Each new instance copies
    /// whatever value it holds at construction time.
    /// </summary>
    public static int ContainerAvailabilityTimeoutDefault = 100000;
    private int m_containerAvailabilityTimeout = ContainerAvailabilityTimeoutDefault;
    private ContainerDataTransfer m_containerDataTransfer = ContainerDataTransferDefault;
    private bool m_containerUseGPU = ContainerUseGPUDefault;


    public static AiModelPreferences Get()
    {
        // Delegates to the AnalysisCore preference store to obtain the instance registered for
        // this type.
        return AnalysisCore.Preferences.GetPreferences<AiModelPreferences>();
    }

    public static long SharedMemorySizeDefault => 2048;
    public static IntermediateFileFormat IntermediateFileFormatDefault => IntermediateFileFormat.SIS;
    public static string DockerRemoteUrlDefault => "http://127.0.0.1:2375";
    public static DockerMode DockerModeDefault => DockerMode.Local;
    public static int ContainerPortDefault => 5000;
    public static int StaticContainerPortDefault => 0;
    public static ContainerDataTransfer ContainerDataTransferDefault => ContainerDataTransfer.File;
    public static bool ContainerUseGPUDefault => true;
    public static bool UseSingleSignOnDefault => true; 
    
    public bool UseSingleSignOn
    {
        get => m_useSingleSignOn;
        set => SetProperty(ref m_useSingleSignOn, value);
    }

    public string AccessToken
    {
        get => m_accessToken;
        set => SetProperty(ref m_accessToken, value);
    }

    public long SharedMemorySize
    {
        get => m_sharedMemorySize;
        set => SetProperty(ref m_sharedMemorySize, value);
    }

    public string ModelMetadataDirectory
    {
        get => m_modelMetadataDirectory;
        set => SetProperty(ref m_modelMetadataDirectory, value);
    }

    public IntermediateFileFormat IntermediateFileFormat
    {
        get => m_intermediateFileFormat;
        set => SetProperty(ref m_intermediateFileFormat, value);
    }

    public DockerMode DockerMode
    {
        get => m_dockerMode;
        set => SetProperty(ref m_dockerMode, value);
    }
    
    public string DockerRemoteUrl 
    {
        get => m_dockerRemoteUrl;
        set => SetProperty(ref m_dockerRemoteUrl, value);
    }
    
    public int ContainerPort
    {
        get => m_containerPort;
        set => SetProperty(ref m_containerPort, value);
    }
    
    public int StaticContainerPort
    {
        get => m_staticContainerPort;
        set => SetProperty(ref m_staticContainerPort, value);
    }

    public int ContainerAvailabilityTimeout
    {
        get => m_containerAvailabilityTimeout;
        set => SetProperty(ref m_containerAvailabilityTimeout, value);
    }
    
    public ContainerDataTransfer ContainerDataTransfer
    {
        get => m_containerDataTransfer;
        set => SetProperty(ref m_containerDataTransfer, value);
    }
    
    /// <summary>
    /// The value is computed, not stored. With the default StaticContainerPort of 0 it is false,
    /// while 8080 makes it true. Zero and negative values both count as no static port. Because it
    /// has no setter, no PropertyChanged is raised for it when StaticContainerPort changes.
    /// </summary>
    public bool UseStaticContainerPort => StaticContainerPort > 0;
    
    public bool ContainerUseGPU
    {
        get => m_containerUseGPU;
        set => SetProperty(ref m_containerUseGPU, value);
    }
    
    public event PropertyChangedEventHandler PropertyChanged;
    
    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        // When nothing has subscribed, the event is null and no handler is invoked.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    
    /// <summary>
    /// CallerMemberName fills propertyName with the calling property's name. A write from the
    /// ContainerPort setter therefore raises PropertyChanged for "ContainerPort".
    /// </summary>
    private void SetProperty<T>(ref T backingField, T value, [CallerMemberName] string propertyName = "")
    {
        // Uses T's default equality, so strings compare by content and enums by value. Writing the
        // value already held leaves the field unchanged and raises nothing.
        if (!EqualityComparer<T>.Default.Equals(backingField, value))
        {
            backingField = value;
            OnPropertyChanged(propertyName);
        }
    }
    
    public event EventHandler SyncRequested;

    /// <summary>
    /// This only raises SyncRequested, and the handlers do any actual syncing.
    /// </summary>
    public void RequestSync()
    {
        SyncRequested?.Invoke(this, EventArgs.Empty);
    }
}
