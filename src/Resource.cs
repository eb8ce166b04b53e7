/*
 * Exposes the generated Android resource constants, such as drawable ids.
 */
namespace LocationConfirm;

public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
{
}
