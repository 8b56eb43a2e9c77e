// The movie exporter (108) draws its frames with this exporter's overlay painter and export bounds.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("calnera.browser.avi_exporter")]
