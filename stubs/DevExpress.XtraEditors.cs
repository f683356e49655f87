// Stand-in for the DevExpress.XtraEditors namespace (a paid library, not served here):
// MCC_export.cs names it in a using and calls none of its members.
namespace DevExpress.XtraEditors
{
}
