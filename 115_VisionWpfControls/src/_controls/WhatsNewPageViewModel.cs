/*
 * View model for a "what's new" page with a title, a header, an image and a description that may
 * contain [text](target) links. Setting Description rebuilds FormatedDescription as plain runs and
 * hyperlinks. Clicking a hyperlink passes its target string to LinkDelegate. Setting ImageUri
 * loads a BitmapImage, or a packaged placeholder image when loading throws an IOException.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Vision.Wpf.Controls;

namespace Vision.Wpf.Controls._controls
{
    public class WhatsNewPageViewModel : DataErrorInfoModel
    {
        public WhatsNewPageViewModel()
        {
            Title = "What's New";

            // The collection is created once and afterwards only cleared and refilled, so a bound
            // view keeps the same instance.
            m_formatedDescription = new ObservableCollection<Inline>();
        }

        const string m_emptyImage = "pack://application:,,,/calneraPro;component/Resources/whatsNew/EmptyImage.png";

        /// <summary>
        /// The default callback ignores the target, so links do nothing until a delegate is
        /// supplied.
        /// </summary>
        LinkDelegate m_linkDelegate = (string _) => { };

        public WhatsNewPageViewModel(LinkDelegate callback) : this()
        {
            m_linkDelegate = callback;
        }

        public LinkDelegate LinkDelegate { get => m_linkDelegate; set => m_linkDelegate = value; }

        string m_title;

        /// <summary>
        /// Title or window title.
        /// </summary>
        public string Title {
            get => m_title;
            set {
                if (m_title != value) {
                    m_title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        string m_header;

        /// <summary>
        /// Title of main area or page.
        /// </summary>
        public string Header {
            get => m_header;
            set {
                if (m_header != value) {
                    m_header = value;
                    OnPropertyChanged(nameof(Header));
                }
            }
        }

        string m_description;

        /// <summary>
        /// Description text.
        /// </summary>
        public string Description {
            get => m_description;
            set {
                if (m_description != value) {
                    m_description = value;
                    GenerateFormatedDescription();
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        private void GenerateFormatedDescription()
        {
            // Group 1 takes a whole [text](target) link, ending at the first closing bracket and
            // parenthesis. Group 2 takes any text up to the next "[". For example, "See
            // [docs](help) now" yields the Run "See ", a Hyperlink "docs" to "help", and the Run "
            // now". A lone "[" that starts no link matches neither group and does not appear in
            // the output.
            var pattern = @"(\[.*?\]\(.*?\))|([^\[]+)";

            int linkGroup = 1;
            int runGroup = 2;

            FormatedDescription.Clear();

            foreach (Match match in Regex.Matches(Description, pattern))
            {
                if (match.Groups[linkGroup].Success)
                {
                    var linkPattern = @"\[(.*?)\]\((.*?)\)";

                    Match linkMatch = Regex.Match(match.Value, linkPattern);
                    if (linkMatch.Success)
                    {
                        Hyperlink hyperlink = new Hyperlink();
                        hyperlink.Inlines.Add(linkMatch.Groups[1].Value);
                        // RelativeOrAbsolute lets a target without a scheme still form a Uri.
                        hyperlink.NavigateUri = new Uri(linkMatch.Groups[2].Value, UriKind.RelativeOrAbsolute);
                        hyperlink.RequestNavigate += (s, e) =>
                        {
                            // The callback receives the raw target text, not the Uri. The field is
                            // read at click time, so a later LinkDelegate assignment also applies
                            // to existing links.
                            m_linkDelegate.Invoke(linkMatch.Groups[2].Value);
                        };

                        FormatedDescription.Add(hyperlink);
                    }
                }
                else if (match.Groups[runGroup].Success)
                {
                    FormatedDescription.Add(new Run(match.Value));
                }
            }
        }

        ObservableCollection<Inline> m_formatedDescription;

        public ObservableCollection<Inline> FormatedDescription {
            get => m_formatedDescription;
            private set {
                if (m_formatedDescription != value) {
                    m_formatedDescription = value;
                    OnPropertyChanged(nameof(FormatedDescription));
                }
            }
        }

        ImageSource m_image;

        public ImageSource Image {
            get => m_image;
            set {
                if (m_image != value) {
                    m_image = value;
                    OnPropertyChanged(nameof(Image));
                }
            }
        }

        string m_imageUri;

        /// <summary>
        /// Image uri.
        /// </summary>
        public string ImageUri {
            get =>  m_imageUri;
            set {
                if (m_imageUri != value) {
                    m_imageUri = value;
                    try {
                        // Only an IOException switches to the placeholder. Any other exception
                        // leaves the setter with m_imageUri already stored and no PropertyChanged
                        // raised.
                        Image = new BitmapImage(new Uri(m_imageUri));
                    }
                    catch (IOException) {
                        Image = new BitmapImage(new Uri(m_emptyImage));
                    }
                    OnPropertyChanged(nameof(ImageUri));
                }
            }
        }
    }
}
