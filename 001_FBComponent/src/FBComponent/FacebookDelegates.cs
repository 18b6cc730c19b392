/*
 * Declares callback signatures for share completion, logout and login, each passing strings such
 * as a share id, message or user's name.
 */
using System;

namespace FBComponent
{
    public delegate void FBShareCompletionHandler(String shareId,String message);
    public delegate void LogOutHandler();

    public delegate void LoggedInHandler(string fullName);
    public delegate void LoggedInUserInfoHandler(string fullname);
}
