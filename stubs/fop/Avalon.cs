// Stand-in for the Avalon framework namespace (org.apache.avalon.framework) that PDFReport imports
// with the IKVM-compiled FOP; PDFReport calls nothing from it, so the namespace only has to exist.
namespace org.apache.avalon.framework
{
	internal static class Framework
	{}
}
