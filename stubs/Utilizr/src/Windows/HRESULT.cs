// Stand-in for Utilizr.Windows.HRESULT (the maker's COM result codes).
namespace Utilizr.Windows
{
    public enum HRESULT
    {
        S_OK = 0,
    }
}
