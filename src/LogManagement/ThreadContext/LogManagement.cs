// The namespaces LPWASDataManipulation.cs imports; no type of them is used.
namespace LogManagement.ThreadContext
{
}
