/*
 * Row whose id is read from the application_text_id field.
 */
using UnityEngine;

public class Item : Occurrence {

    //constructeur par défaut
    public Item() { }

    public int getId() {
        return getFieldint("application_text_id");
    }
}
