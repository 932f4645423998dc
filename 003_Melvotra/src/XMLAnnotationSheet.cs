/*
 * XML-serializable annotation sheet: server id, localized name, sharing details and last-sync
 * date, plus four lists of drawn content (image annotations, lines, text annotations, comment
 * boxes). Because each list carries XmlElement, XmlSerializer writes its items as repeated sibling
 * elements with no wrapper. The constructors and Add methods copy image annotations and lines with
 * their copy constructors but store text annotations and comment boxes as the caller's objects. So
 * a copied sheet has its own lists, yet it shares text and comment-box objects with its source.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[System.Serializable]
public class XMLAnnotationSheet
{
    [XmlElement("ServerId")]
    public int ServerId;
    [XmlElement("Name")]
    public VocabularyTerm Name;
    [XmlElement("IsOfficial")]
    public bool IsOfficial;
    [XmlElement("ShareEmail")]
    public string ShareEmail;
    [XmlElement("ShareName")]
    public string ShareName;
    [XmlElement("SharingStatus")]
    public int SharingStatus;
    [XmlElement("LastSynchDate")]
    public string LastSynchDate;

    [XmlElement("Annotations")]
    public List<XMLAnnotation> Annotations;
    [XmlElement("Lines")]
    public List<XMLLine> Lines;
    /// <summary>
    /// The element names are shortened to TAs and CBs, so renaming the fields has no effect on the
    /// stored XML, but changing these strings breaks reading existing files.
    /// </summary>
    [XmlElement("TAs")]
    public List<XMLTextAnnotation> TextAnnotations;
    [XmlElement("CBs")]
    public List<XMLCommentBox> CommentBoxes;


    /// <summary>
    /// The four lists are not created here; any list whose elements are absent from the XML is left
    /// null.
    /// </summary>
    public XMLAnnotationSheet()
    {
        this.ServerId = 0;
        this.LastSynchDate = "";
        this.SharingStatus = 0;    
    }

    /// <summary>
    /// Starts a sheet with four empty lists, so the Add methods can be called at once.
    /// </summary>
    public XMLAnnotationSheet(int id, VocabularyTerm name, bool isOfficial, string shareEmail, string shareName, int sharingStatus, string lastEditDate)
    {
        this.ServerId = id;
        this.Name = name;
        this.IsOfficial = isOfficial;
        this.ShareEmail = shareEmail;
        this.ShareName = shareName;
        this.SharingStatus = sharingStatus;
        this.LastSynchDate = lastEditDate;
        this.Annotations = new List<XMLAnnotation>();
        this.Lines = new List<XMLLine>();
        this.TextAnnotations = new List<XMLTextAnnotation>();
        this.CommentBoxes = new List<XMLCommentBox>();
    }

    public XMLAnnotationSheet(int id, VocabularyTerm name, bool isOfficial, string shareEmail, string shareName, int sharingStatus, string lastEditDate,
                              List<XMLAnnotation> annotations, List<XMLLine> lines, List<XMLTextAnnotation> textAnnotations, List<XMLCommentBox> commentBoxes)
    {
        this.ServerId = id;
        this.Name = name;
        this.IsOfficial = isOfficial;
        this.ShareEmail = shareEmail;
        this.ShareName = shareName;
        this.SharingStatus = sharingStatus;
        this.LastSynchDate = lastEditDate;
        this.Annotations = new List<XMLAnnotation>();
        // Each input list must be non-null, because foreach over null throws before the sheet is
        // complete.
        foreach (XMLAnnotation annotation in annotations)
        {
            // An image annotation holds only value fields, so this copy is fully independent.
            this.Annotations.Add(new XMLAnnotation(annotation)); 
        }
        this.Lines = new List<XMLLine>();
        foreach (XMLLine line in lines)
        {
            // The XMLLine copy constructor keeps the same Points list and color object, so the
            // copy is one level deep.
            this.Lines.Add(new XMLLine(line));
        }
        this.TextAnnotations = new List<XMLTextAnnotation>();
        foreach (XMLTextAnnotation textAnnotation in textAnnotations)
        {
            // Added by reference: later edits to this object through the caller also show up in
            // this sheet.
            this.TextAnnotations.Add(textAnnotation);
        }
        this.CommentBoxes = new List<XMLCommentBox>();
        foreach (XMLCommentBox commentBox in commentBoxes)
        {
            this.CommentBoxes.Add(commentBox);
        }
    }

    /// <summary>
    /// Needs all four source lists non-null; a sheet built by the parameterless constructor and
    /// read from XML without some list elements would fail here.
    /// </summary>
    public XMLAnnotationSheet(XMLAnnotationSheet annotationSheet)
    {
        this.ServerId = annotationSheet.ServerId;
        this.Name = annotationSheet.Name;
        this.IsOfficial = annotationSheet.IsOfficial;
        this.ShareEmail = annotationSheet.ShareEmail;
        this.ShareName = annotationSheet.ShareName;
        this.SharingStatus = annotationSheet.SharingStatus;
        this.LastSynchDate = annotationSheet.LastSynchDate;
        this.Annotations = new List<XMLAnnotation>();
        foreach (XMLAnnotation annotation in annotationSheet.Annotations)
        {
            this.Annotations.Add(new XMLAnnotation(annotation));
        }
        this.Lines = new List<XMLLine>();
        foreach (XMLLine line in annotationSheet.Lines)
        {
            this.Lines.Add(new XMLLine(line));
        }
        this.TextAnnotations = new List<XMLTextAnnotation>();
        foreach (XMLTextAnnotation textAnnotation in annotationSheet.TextAnnotations)
        {
            this.TextAnnotations.Add(textAnnotation);
        }
        this.CommentBoxes = new List<XMLCommentBox>();
        foreach (XMLCommentBox commentBox in annotationSheet.CommentBoxes)
        {
            this.CommentBoxes.Add(commentBox);
        }

    }

    /// <summary>
    /// Stores a copy, so changes the caller makes to a afterwards do not reach the sheet.
    /// </summary>
    public void AddAnnotation(XMLAnnotation a)
    {
        this.Annotations.Add(new XMLAnnotation(a));
    }

    public void AddLine(XMLLine l)
    {
        this.Lines.Add(new XMLLine(l));
    }

    public void AddTextAnnotation(XMLTextAnnotation ta)
    {
        // Unlike AddAnnotation and AddLine, stores the caller's instance itself.
        this.TextAnnotations.Add(ta);
    }

    public void AddCommentBox(XMLCommentBox cb)
    {
        this.CommentBoxes.Add(cb);
    }

    public void RemoveAllAnnotations()
    {
        // Assigns fresh lists instead of clearing the old ones, so any list reference taken
        // earlier keeps its items. It also makes the lists non-null even on a sheet whose lists
        // were null.
        this.Annotations = new List<XMLAnnotation>();
        this.Lines = new List<XMLLine>();
        this.TextAnnotations = new List<XMLTextAnnotation>();
        this.CommentBoxes = new List<XMLCommentBox>();
    }
}
