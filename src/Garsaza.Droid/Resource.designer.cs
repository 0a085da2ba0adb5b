using _Microsoft.Android.Resource.Designer;

namespace Garsaza.Droid
{
    public class Resource : ResourceConstant
    {
    }
}
