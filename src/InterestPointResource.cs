/*
 * Reads one row linking an interest point to a resource in a given language, returning each id
 * from its named field.
 */
using UnityEngine;

public class InterestPointResource : Occurrence {
    //constructeur par défaut
    public InterestPointResource() { }

    public int getId() {
        return getFieldint("interestPointResource_id");
    }

    public int getInterestPointId() {
        return getFieldint("interestPointResource_interestPoint_id");
    }

    public int getResourceId() {
        return getFieldint("interestPointResource_resource_id");
    }

    public int getLangId() {
        return getFieldint("interestPointResource_lang_id");
    }
}
