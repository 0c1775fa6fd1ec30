namespace Selritro.Core.Views
{
    public partial class UserListsView
    {
    }
}
