/*
 * Plain data for one inventory buff, filled field by field from one JSON line.
 */
using System.Collections.Generic;

public class InventoryBuffConfig
{
    public int id;
    public InventoryBuffTemplate skillTemplate;
    public List<ConfigParameter> parameters;
}
