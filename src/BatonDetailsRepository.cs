/*
 * Looks up baton details by integer id, by string uid, or all at once, and offers Close.
 */
using System.Collections.Generic;

public interface BatonDetailsRepository
{
    BatonDetails FindById(int id);
    BatonDetails FindByUid(string uid);
    List<BatonDetails> FindAll();

    void Close();
}
