/*
 * Finds enemy details all at once, by numeric id or by uid, and has a Close call.
 */
using System.Collections.Generic;

public interface EnemyDetailsRepository
{
    List<EnemyDetails> FindAll(bool includeNoCardDrop = false);
    EnemyDetails FindById(int id);
    EnemyDetails FindByUid(string uid);
    void Close();
}
