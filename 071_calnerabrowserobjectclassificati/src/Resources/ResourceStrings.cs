// The trainer's strings (the original resource file is absent).
namespace calnera.browser.objectclassification.Resources
{
    public class ResourceStrings
    {
        public static string ObjectClassificationTrainer_Title => "Object Classification Trainer";
    }
}
