/*
 * Declares AlternativeBgm lookups that return every record, the records for a Region, or one by
 * id, plus Close.
 */
using System.Collections.Generic;

public interface AlternativeBgmRepository {

	List<AlternativeBgm> FindAll();
	List<AlternativeBgm> FindAllByRegion (Region region);
	AlternativeBgm FindById (int id);
	void Close();
}
