/*
 * Subclass of LoginViewModel whose empty constructor adds no state or behavior.
 */
namespace GUI.Win.ViewModel
{
    public class DesignTimeLoginViewModel : LoginViewModel
    {
        public DesignTimeLoginViewModel()
        {
        }
    }
}
