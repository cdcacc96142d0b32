/*
 * Declares BatonBoxDetails lookups that return every record or one by id, plus Close.
 */
using System.Collections.Generic;

public interface BatonBoxDetailsRepository {

	List<BatonBoxDetails> FindAll();
	BatonBoxDetails FindById(int id);
	void Close();
}
