/*
 * Holds one set of login credentials. ToString shows the password as "****" when it is set, and as
 * blank when it is empty or null.
 */
using UnityEngine;

public class LoginData
{
    #region Members

    public string   email;
    public string   password;
	public int		authTypeId;

	#endregion

	#region Methods

	public LoginData(string email, string password, int authTypeId)
	{
		this.email = email;
		this.password = password;
		this.authTypeId = authTypeId;
	}

    public override string ToString()
	{
		return "LoginData; email= "+email+", password= "+(string.IsNullOrEmpty(password) ? "" : "****")+", authTypeId= "+authTypeId;
    }

    #endregion

}
