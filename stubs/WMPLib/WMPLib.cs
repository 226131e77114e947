// Compile-level stand-in for the Windows Media Player COM interop (WMPLib). The web site only names
// the namespace (ELSATRASecurityModule.cs); no type of it is used.
namespace WMPLib
{
}
