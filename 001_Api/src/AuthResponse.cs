/*
 * Serializable authentication reply carrying an array of user records and an info string.
 */
using System;

[Serializable]
public class AuthResponse
{
    public AuthUser[] data;
    public string info;
}
