/// <summary>
/// Subject categories; NotSelected is zero, so each SubjectN has value N+1, for example Subject3 is
/// 4.
/// </summary>
public enum SubjectCategory
{
     NotSelected = 0,
     Subject0 = 1,
     Subject1 = 2,
     Subject2 = 3,
     Subject3 = 4,
     Subject4 = 5,
     Subject5 = 6
}
