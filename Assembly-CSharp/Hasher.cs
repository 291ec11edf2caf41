using UnityEngine;

// Registering utility that calculates a fast hash from a collection of values for the purpose of deciding if there has been a state change to which you need to react.
// IMPLEMENTATION IDEA: Zero it before you update stats or change which animation cycle you think is running, update your estimates on your own registrations, then see if anything happened.
[System.Serializable]
public class Hasher {
	/// <summary>
	/// Order matters for the result, so callers must register values in the same sequence each time
	/// to compare hashes.
	/// </summary>
	public int hashCode;

	public virtual Hasher Reset (){
		hashCode=0;
		return(this);
	}

	// Hash (50,51) has a different value to Hash(51,50), the hash picks up to 31 bits of signed integer hash.
	public virtual Hasher Hash (int v) {
		// The arithmetic is not checked and can wrap past int range before the modulo. The result
		// may then be negative, and it is only used for equality checks.
		hashCode=((hashCode+v)*(v+3))%0x7fffffff;
		return(this);
	}
	// Hash (50,51) has a different value to Hash(51,50), the hash picks up to 31 bits of signed integer hash.
	public virtual Hasher Hash (short v) {
		hashCode=((hashCode+v)*(v+3))%0x7fffffff;
		return(this);
	}

	// Hash (5.0,5.1) has a different value to Hash(5.1,5.0).
	public virtual Hasher Hash (float v) {
		// The float path casts to int after the modulo, so fractional differences below 1 can give
		// the same hash.
		hashCode=(int)(((hashCode+v)*(hashCode+v*100003))%536858587);
		return(this);
	}

	public virtual Hasher Hash (bool v) {
		hashCode=((hashCode+(v?123:321))*(v?789:987));
		return(this);
	}
	
	public virtual Hasher Hash(Vector2 v){
		Hash(v.x).Hash(v.y);
		return(this);
	}
	
	public virtual Hasher Hash (Vector3 v) {
		Hash(v.x).Hash(v.y).Hash(v.z);
		return(this);
	}

	// Guaranteed 'different' next bump
	public virtual void Bump() => hashCode++;
}
