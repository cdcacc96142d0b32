/*
 * Reads an encrypted four-field file once at construction and indexes each row by id. Each row
 * holds an id, a product id and per-platform store ids. FindById returns null for unknown ids
 * without logging.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlatFileInAppProductDetailRepository : InAppProductDetailRepository
{
    public const string filename = "qaAv3eMqVN";

    private Dictionary<int, InAppProductDetail> data;

    public FlatFileInAppProductDetailRepository()
    {
        string filepath = Keys.GetPathFilePath(filename);
        FieldSet[] fieldsList = Player.ParseEncryptedFile(filepath, 4, '|');
        this.data = new Dictionary<int, InAppProductDetail>(fieldsList.Length);
        for (int i = 0; i < fieldsList.Length; i++)
        {
            InAppProductDetail inAppProductDetail = new InAppProductDetail ()
            {
                Id = fieldsList[i].GetInt(0),
                ProductId = fieldsList[i].GetString(1),
                IOSId = fieldsList[i].GetString(2),
                AndroidId = fieldsList[i].GetString(3)
            };
            // Dictionary.Add throws on a repeated id, so ids in the file must be unique.
            this.data.Add(inAppProductDetail.Id, inAppProductDetail);
        }
    }

    public InAppProductDetail FindById(int id)
    {
        if (data.ContainsKey(id))
        {
            return data[id];
        }
        return null;
    }
}
