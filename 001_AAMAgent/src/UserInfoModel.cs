using System;

namespace AAMAgent
{
    /// <summary>
    /// Plain data holder. The string fields start empty instead of null.
    /// </summary>
    public class UserInfoModel
    {

        public int Index;

        public bool IsRegEWBM;

        public string UserName = string.Empty;

        public string UserID   = string.Empty;

        public string Email = string.Empty;

        public string Mobile = string.Empty;

    }
}
