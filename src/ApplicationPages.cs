/*
 * Names each page of the app as an enum value; other code uses these values to choose where to
 * navigate.
 */
namespace PrivatePhoto
{
    public enum ApplicationPages
    {
        LockScreen,
        AddNewAlbum,
        PrivateAlbumsList,
        PrivateAlbumContentDisplay,
        PhoneAlbumList,
        PhoneAlbumContentDisplay,
        ApplicationSetting,
    }

}
