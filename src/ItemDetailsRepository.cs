/*
 * Reads item details by id, uid string or row, with a row count and Close.
 */
using System.Collections.Generic;

/// <summary>
/// [WIKI] ItemDetailsRepository
/// </summary>
public interface ItemDetailsRepository
{
	ItemDetails FindById(int id);

	ItemDetails FindByUid(string uid);

	List<ItemDetails> FindByRow(int row);

	List<ItemDetails> FindAll();

	int RowsCount();

	void Close();
}
