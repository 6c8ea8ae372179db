// The namespace EditKey.ascx.cs imports; no type of it is used.
namespace MKIndentityManagement
{
}
