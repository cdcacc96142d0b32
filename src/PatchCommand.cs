/*
 * Describes one patch step, either downloading or deleting a file path. Equality and hashing
 * combine the command and the path, so a set of these holds each pair only once.
 */
using UnityEngine;

public class PatchCommand {

	public string filePath {
  		get;
  		set;
    }

	public Command command {
		get;
		set;
	}

	public enum Command 
	{
	    Download,
	    Delete
	}

	public override int GetHashCode() 
	{
	    int hash = 31;
	    int hashcode = 1;
	      // Example: Delete (underlying value 1) with a null path gives 31*1+1 = 32, then 31*32+0
	      // = 992.
	      hashcode = hash * hashcode + command.GetHashCode();
	      hashcode = hash * hashcode 
	          + (filePath == null ? 0 : filePath.GetHashCode());
	    return hashcode;
	}

	public override bool Equals(System.Object obj)
	{
	    if (ReferenceEquals(this, obj)) {
	      return true;
	    }

	    // Comparing exact types keeps subclasses from ever equaling a PatchCommand.
	    if (obj == null || GetType() != obj.GetType()) {
	      return false;
	    }

	    PatchCommand other = (PatchCommand) obj;
	    return command.Equals(other.command) && 
	        (filePath == other.filePath || (filePath != null && filePath.Equals(other.filePath)));
	}
}
