/*
 * Holds four strings describing one music CD entry (title, album, ability name and ability
 * description), all set together by the constructor.
 */
using UnityEngine;

public struct CDInfo
{
    public CDInfo(string title, string album, string abilityname, string abilitydescription)
    {
        this.title = title;
        this.album = album;
        this.abilityname = abilityname;
        this.abilitydescription = abilitydescription;
    }

    public string title;
    public string album;
    public string abilityname;
    public string abilitydescription;
}
