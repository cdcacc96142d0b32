/*
 * Plain mutable record holding a product id with its display name and description text.
 */
using System;

public class InAppProductAdditional
{
    public InAppProductAdditional() { }

    public int Id
    {
        get;
        set;
    }

    public String Name
    {
        get;
        set;
    }

    public String Description
    {
        get;
        set;
    }
}
