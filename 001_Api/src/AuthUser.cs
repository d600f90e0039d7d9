/*
 * Serializable user record returned by authentication; its strings default to empty and status
 * starts at 7 unless the payload sets it.
 */
using System;

[Serializable]
public class AuthUser
{
    public string token=string.Empty;
    public string name=string.Empty;
    public string hw_type=string.Empty;
    public int status = 7;
    public int role_id;
    public string role=string.Empty;
    public int notification;
    public int id;
    public string franch_email=string.Empty;
    public float balance;
    
}
