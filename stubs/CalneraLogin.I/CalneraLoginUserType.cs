// Stand-in for CalneraLogin.I's user types (the login component is not in this code base): the kinds of user a plug-in feature is meant for.
namespace CalneraLogin.I
{
    public enum CalneraLoginUserType
    {
        endUser,
        technology,
    }
}
