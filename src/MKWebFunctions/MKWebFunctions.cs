// The namespace LPWASDataManipulation.cs imports; no type of it is used.
namespace MKWebFunctions
{
}
