// Namespaces the sources import with a using directive while every type they take from them is
// declared elsewhere (or is still missing and reported by name). Declaring them lets those files
// compile and name what they really lack.

namespace Zenlelio.Micro.Interfaces.Tools { }
namespace Zenlelio.Micro.Imaging.Utilities { }
namespace Zenlelio.Micro.Algorithm { }
namespace Zenlelio.Micro.Serialization { }
namespace Zenlelio.Micro.IO.Object { }
namespace Zenlelio.Micro.Instrumentation.Diagnostics { }
namespace Zenlelio.Micro.Globalization { }
namespace Zenlelio.Micro.Imaging.Extensions { }
namespace Zenlelio.Micro.Imaging.Channels { }
namespace Zenlelio.Micro.Imaging.Annotations { }
namespace Zenlelio.Micro.Imaging.Abstractions.Metadata { }
namespace Zenlelio.Micro.Foundation { }
namespace Zenlelio.Micro.Imaging.Storage { }
namespace Zenlelio.Micro.Annotations { }
