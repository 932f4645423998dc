/*
 * Holds the app's user-facing texts as public static VocabularyTerm fields, each built from four
 * strings in English, French, German and Japanese order, and keeps the single current-language
 * choice. The language lives in a private field guarded by a flag. On their first call, the two
 * getters fill it from the device's system language, unless one of the SetLanguageCode overloads
 * has already run. A setter call at any later time simply replaces it. GetCurrentWebLangCode and
 * the string overload of SetLanguageCode convert between that language and a lowercase two-letter
 * code, so for the four supported languages a code read from one can be passed back to the other
 * unchanged.
 */
using System;
using UnityEngine;



/// <summary>
/// Being static, the class builds its fields in the order they are written before its static fields
/// are first used. None of them is readonly, so any code can replace a term, and every later reader
/// then sees the replacement.
/// </summary>
public static class VOCABULARY
{


	/// <summary>
	/// GetDefaultData and both SetLanguageCode overloads set this flag, and it never goes back to
	/// false. A language set before the first GetCurrentLangCode or GetCurrentWebLangCode call is
	/// kept on that call.
	/// </summary>
	private static bool Initialized = false;

	/// <summary>
	/// The four texts are passed by position with no names. Swapping two arguments puts a
	/// translation into the wrong language slot, and the compiler cannot catch it because all four
	/// are plain strings.
	/// </summary>
	public static VocabularyTerm BadPassword = new VocabularyTerm(
		"E-mail address and / or password invalid",
		"Adresse e-mail et / ou mot de passe invalide.",
		"Die von Ihnen eingegebene E-Mail-Adresse oder das von Ihnen eingegebene Passwort ist ungültig.",
		"メールアドレスまたは、パスワードに誤りがあります。"
	);

	/// <summary>
	/// NoInternetTitle and NoInternetMsg below form a heading and body pair. NoInternetConnection
	/// further down is a separate field with its own wording, so editing one of them leaves the
	/// others unchanged.
	/// </summary>
	public static VocabularyTerm NoInternetTitle = new VocabularyTerm(
		"Network error",
		"Erreur réseau ",
		"Netzwerkfehler",
		"ネットワークエラー"
	);


	public static VocabularyTerm NoInternetMsg = new VocabularyTerm(
		"Please connect to the Internet to restore your purchase.",
		"Merci de vous connecter à internet pour restaurer vos achats  ",
		"Bitte überprüfen Sie Ihre Internetverbindung, um Ihre frühere Einkäufe zu laden",
		"インターネットに接続して購入を復元してください"
	);

	/// <summary>
	/// Title and Msg terms come in pairs sharing a prefix, as here and with PleaseWaitTitle below.
	/// Each half is its own field, so a pair's texts are edited independently.
	/// </summary>
	public static VocabularyTerm RestoringPurchasesTitle = new VocabularyTerm(
		"Restoration in progess",
		"Restauration en cours",
		"Wiederherstellung Ihren früheren Einkäufen in Bearbeitung",
		"復元中"
	);

	public static VocabularyTerm RestoringPurchasesMsg = new VocabularyTerm(
		"We are currently restoring your previous purchases.",
		"Nous sommes en train de restaurer vos achats",
		"Wir laden Ihre früheren Einkäufe...",
		"前回の購入を復元しています"
	);

	/// <summary>
	/// PleaseWaitTitle is a different term from PleaseWait further down, which holds the plain wait
	/// phrase. The similar names do not link their values.
	/// </summary>
	public static VocabularyTerm PleaseWaitTitle = new VocabularyTerm(
		"We are almost ready",
		"Nous sommes presque prêts",
		"Wir sind fast bereit",
		"もうすぐ準備完了"
	);

	/// <summary>
	/// PleaseWaitCantRestorePurchasesMsg pairs with PleaseWaitTitle, not with
	/// RestoringPurchasesTitle, despite sharing the restore wording.
	/// </summary>
	public static VocabularyTerm PleaseWaitCantRestorePurchasesMsg = new VocabularyTerm(
		"We can't restore your purchases now. Please wait one minute and try again.",
		"Nous ne pouvons pas encore restaurer vos achats. Merci d'essayer à nouveau dans une minute. ",
		"Wir können Ihre früheren Einkäufe noch nicht laden. Bitte warten Sie eine Minute und versuchen Sie es nochmals.",
		"購入を復元できません。1分後にやり直してください。"
	);

	/// <summary>
	/// Trailing spaces, such as the one on this English text, are part of the stored value. Any
	/// layout or string comparison that uses the text sees them.
	/// </summary>
	public static VocabularyTerm PullUpToLoadMore = new VocabularyTerm(
		"Pull up to load more ",
		"Tirer vers le haut pour charger plus",
		"Ziehen Sie den Finger nach oben, um mehr zu laden",
		"上スワイプでさらに読み込み"
	);

	/// <summary>
	/// Downloading holds a "loading more" message. Download and Downloaded further down hold short
	/// labels, so the field names alone do not tell the three apart.
	/// </summary>
	public static VocabularyTerm Downloading = new VocabularyTerm(
		"Loading more scores…",
		"Chargement de plus de partitions…",
		"Laden von weiteren Partituren",
		"楽譜をさらに読み込んでいます…"
	);

	/// <summary>
	/// NoInternetConnection is a short stand-alone wording. The longer explanations for the same
	/// condition are in NoInternetMsg and MANoInternetText.
	/// </summary>
	public static VocabularyTerm NoInternetConnection = new VocabularyTerm(
		"No Internet Connection",
		"Pas de connexion Internet",
		"Keine Internetverbindung",
		"インターネット接続がありません"
	);

	/// <summary>
	/// One-line terms such as All and Loading take the same four positional arguments as the
	/// multi-line ones; layout has no effect on the values.
	/// </summary>
	public static VocabularyTerm All = new VocabularyTerm("All", "Tous", "Alle", "全て");

	public static VocabularyTerm Loading = new VocabularyTerm("Loading...", "Chargement...", "Ladung...", "読み込み中...");

	/// <summary>
	/// Score and Scores further down hold identical texts as separate fields, so changing one
	/// leaves the other as it was.
	/// </summary>
	public static VocabularyTerm Score = new VocabularyTerm("Score", "Partition", "Partitur", "楽譜");
	/// <summary>
	/// Accompaniment stores the word "Audio" in three languages rather than a translation of its
	/// field name. Readers get the stored text whatever the field is called.
	/// </summary>
	public static VocabularyTerm Accompaniment = new VocabularyTerm("Audio", "Audio", "Audio", "音源");
	/// <summary>
	/// bpm has the same text in all four slots, so every language yields "bpm".
	/// </summary>
	public static VocabularyTerm bpm = new VocabularyTerm("bpm", "bpm", "bpm", "bpm");
	public static VocabularyTerm Tempo = new VocabularyTerm("Tempo", "Tempo", "Tempo", "テンポ");
	public static VocabularyTerm Play = new VocabularyTerm("Play", "Jouer", "Spielen", "再生");
	public static VocabularyTerm Rec = new VocabularyTerm("Rec", "Rec", "Rec", "録音");
	public static VocabularyTerm Loop = new VocabularyTerm("Loop", "Boucle", "Wiederholung", "繰り返し");
	public static VocabularyTerm Cursor = new VocabularyTerm("Cursor", "Curseur", "Cursor", "カーソル");
	public static VocabularyTerm Metronome = new VocabularyTerm("Metronome", "Métronome", "Metronom", "メトロノーム");
	/// <summary>
	/// CreateScore and EditScore carry identical texts in every language. They differ only as
	/// fields, so either can be reworded alone.
	/// </summary>
	public static VocabularyTerm CreateScore = new VocabularyTerm(
		"Annotate the score",
		"Annoter la partition",
		"Die Partitur versehen",
		"楽譜に注釈をつける"
	);

	public static VocabularyTerm EditScore = new VocabularyTerm(
		"Annotate the score",
		"Annoter la partition",
		"Die Partitur versehen",
		"楽譜に注釈をつける"
	);
	public static VocabularyTerm Print = new VocabularyTerm("Print", "Imprimer", "Druck", "印刷");
	/// <summary>
	/// The German text of Guide matches the German text of GuideTitle further down, while the other
	/// languages differ between the two.
	/// </summary>
	public static VocabularyTerm Guide = new VocabularyTerm("Guide", "Guide", "Startanleitung", "ガイド");
	public static VocabularyTerm WithoutAnnotations = new VocabularyTerm(
		"Without annotations",
		"Sans annotations",
		"Ohne Anmerkungen",
		"注釈なし"
	);

	public static VocabularyTerm NoAccompaniment = new VocabularyTerm(
		"No accompaniment",
		"Sans accompagnement",
		"Keine Begleitung",
		"伴奏なし"
	);

	/// <summary>
	/// This question and SureDeleteScore below are separate terms from the Yes, No, Cancel and
	/// Delete answers. Which answers appear with which question is not fixed by this class.
	/// </summary>
	public static VocabularyTerm SureChangeLevel = new VocabularyTerm(
		"Are you sure you want to change level?",
		"Etes-vous sûr de vouloir changer de niveau?",
		"Sind Sie sicher, dass Sie die Schwierigkeitsstufe ändern möchten?",
		"本当に難易度を変更しますか？"
	);

	public static VocabularyTerm SureDeleteScore = new VocabularyTerm(
		"Are you sure you wish to delete this score?",
		"Êtes-vous sûr(e) de vouloir supprimer cette partition? ",
		"Sind Sie sicher, dass Sie dieses Element löschen wollen? ",
		"本当に作成した楽譜を削除しますか？"
	);

	/// <summary>
	/// Cancel and Delete are upper case in English, French and German, unlike Yes and No further
	/// down. That casing appears as stored unless it is changed where the text is shown.
	/// </summary>
	public static VocabularyTerm Cancel = new VocabularyTerm("CANCEL", "ANNULER", "ABBRECHEN", "キャンセル");
	public static VocabularyTerm Delete = new VocabularyTerm("DELETE", "SUPPRIMER", "LÖSCHEN", "削除");

	public static VocabularyTerm NewScore = new VocabularyTerm(
		"New Score",
		"Nouvelle partition",
		"Partitur ändern",
		"新しい楽譜"
	);

	public static VocabularyTerm ScoreName = new VocabularyTerm(
		"Name of my score",
		"Nom de ma partition",
		"Name meiner Partitur",
		"楽譜の名前"
	);

	public static VocabularyTerm FindScore = new VocabularyTerm(
		"Find your score in the 'score' column on the left",
		"Retrouvez votre partition dans la colonne 'partition' sur la gauche",
		"Sie können diese Partitur im Partiturmenü links oben wiederfinden",
		"左にある「楽譜」欄に表示されます。"
	);

	public static VocabularyTerm ThanksChoosingName = new VocabularyTerm(
		"Thank you for choosing a name for the new score",
		"Merci de saisir un nom pour la nouvelle partition",
		"Bitte für die neue Partitur einen Namen eingeben",
		"新しい楽譜に名前をつけてくださりありがとうございます"
	);

	public static VocabularyTerm Close = new VocabularyTerm("Close", "Fermer", "Schliessen", "閉じる");
	/// <summary>
	/// Save is upper case in English and French but mixed case in German, so the three do not share
	/// one style.
	/// </summary>
	public static VocabularyTerm Save = new VocabularyTerm("SAVE", "SAUVEGARDER", "Sichern", "保存");
	public static VocabularyTerm CreatingScore = new VocabularyTerm(
		"Creating Score. Please wait",
		"Création de la partition. Merci de patienter.",
		"Die Partitur wird erstellt. Bitte warten.",
		"楽譜を作成中です。少々お待ちください"
	);

	/// <summary>
	/// LoopInstructions embeds a \n line break and escaped double quotes in each language. The
	/// break splits every translation into a selection step and a settings hint, so the text spans
	/// two lines wherever newlines are honoured.
	/// </summary>
	public static VocabularyTerm LoopInstructions = new VocabularyTerm(
		"Press on one measure to select a starting point and on another measure to select an end point.\nGo in \"Settings\" to change the count-off at the beginning of a loop.",
		"Appuyez sur une mesure pour sélectionner un point de départ et sur une autre mesure pour indiquer la fin.\nPour modifier le signal de départ au début d'une boucle, allez dans \"Paramètres\".",
		"Wählen Sie einfach den ersten und letzten Takt, um sie festzulegen.\nRufen Sie « Einstellungen » auf, um die Dauer des Vorzählersignals vor dem Start einer neuen Schleife einzustellen.",
		"始まりと終わりとなる小節を押して選択してください。\n\"設定\"に進み、繰り返しを始める時、出だしカウントの長さを変える"
	);

	public static VocabularyTerm RecordInLibrary = new VocabularyTerm(
		"Find your record in library",
		"Retrouvez votre enregistrement dans la bibliothèque",
		"Finden Sie Ihre Aufnahme in der Bibliothek ",
		"録音を一覧から探す"
	);

	/// <summary>
	/// RecordTitle shares its French text with SoundedAccompaniments below, so the two read the
	/// same in French but differ in English.
	/// </summary>
	public static VocabularyTerm RecordTitle = new VocabularyTerm(
		"Record title",
		"Piste audio",
		"Aufnahme",
		"タイトルを入力"
	);

	public static VocabularyTerm NoMicrophone = new VocabularyTerm(
		"We cannot find a microphone on your device",
		"Nous ne pouvons pas accéder à votre microphone",
		"Es kann keine Verbindung zu Ihrem Mikrophon hergestellt werden.",
		"お使いの機器にマイクが見つかりません"
	);

	public static VocabularyTerm OldBrowser = new VocabularyTerm(
		"Please use Google Chrome or Mozilla Firefox to access the recording functionality",
		"Merci d'utiliser Google Chrome ou Mozilla Firefox pour accéder à la fonctionnalité d'enregistrement ",
		"Bitte verwenden Sie Google Chrome oder Mozilla Firefox, um die Aufnahmefunktion zu nutzen.",
		"_"
	);

	public static VocabularyTerm EnterText = new VocabularyTerm(
		"Enter text...",
		"Entrer texte...",
		"Texte...",
		"テキストを入力"
	);

	public static VocabularyTerm Preview = new VocabularyTerm("Preview", "Aperçu", "Übersicht", "プレビュー");
	public static VocabularyTerm Pause = new VocabularyTerm("Pause", "Pause", "Pause", "停止");

	public static VocabularyTerm ChangeLevel = new VocabularyTerm(
		"Change score",
		"Changer de partition",
		"Partitur wechseln",
		"楽譜を変更"
	);

	/// <summary>
	/// SoundedAccompaniments is the plural audio-tracks label. Accompaniment and NoAccompaniment
	/// above are separate single-word and "none" labels.
	/// </summary>
	public static VocabularyTerm SoundedAccompaniments = new VocabularyTerm(
		"Audio tracks",
		"Piste audio",
		"Audiospuren",
		"音源トラック"
	);

	public static VocabularyTerm Scores = new VocabularyTerm("Score", "Partition", "Partitur", "楽譜");

	/// <summary>
	/// The guide texts are separate fields, GuideTitle followed by Guide1 to Guide12. The class
	/// holds no array of them, so adding a step means adding a new field and referring to it by
	/// name.
	/// </summary>
	public static VocabularyTerm GuideTitle = new VocabularyTerm(
		"Start-up guide",
		"Guide de démarrage",
		"Startanleitung",
		""
	);

	/// <summary>
	/// Guide1 to Guide12 describe the controls whose short labels sit higher up, such as Play,
	/// Loop, Cursor and Print. Rewording a label does not update its guide line.
	/// </summary>
	public static VocabularyTerm Guide1 = new VocabularyTerm(
		"The bar indicates the progression of the piece. To move within the piece, click on the measure that you would like to go to.",
		"Le curseur de défilement indique la progression du morceau. Pour se déplacer dans le morceau, appuyer sur la mesure désirée.",
		"Der Balken zeigt den Ablauf des Stücks an. Um im Stück vor- oder zurückzugehen, auf den gewünschten Takt drücken.",
		""
	);

	public static VocabularyTerm Guide2 = new VocabularyTerm(
		"Play: Start / stop reading.",
		"Jouer: Lancer / stopper la lecture. ",
		"Spielen: Abspielen starten / stoppen.",
		""
	);

	/// <summary>
	/// Some guide terms put several arguments on one line, but the order is still English, French,
	/// German, Japanese.
	/// </summary>
	public static VocabularyTerm Guide3 = new VocabularyTerm("Record: Recording yourself. You can find your recordings in the library.",
		"Enregistrement: S'enregistrer. Retrouvez vos enregistrements dans la bibliothèque.", "Aufnahme: Sich aufnehmen. Finden Sie Ihre Aufnahmen in der Bibliothek wieder.", "");

	public static VocabularyTerm Guide4 = new VocabularyTerm(
		"Metronome: Start / stop the metronome.",
		"Métronome: Démarrer / arrêter le métronome",
		"Metronom: Metronom starten / anhalten",
		""
	);

	public static VocabularyTerm Guide5 = new VocabularyTerm("Accompaniment: Choose the musical accompaniment. We recommend using headphones of loudspeakers for a better sound quality.",
		"Accompagnement: Choississez l'accompagnement musical. Il est conseillé d'utiliser des écouteurs ou des haut-parleurs pour une meilleure qualité de son. ",
		"Begleitung: Wählen Sie eine Begleitung. Es wird empfohlen Kopfhörer oder Lautsprecher zu benutzen für eine bessere Tonqualität.", "");

	public static VocabularyTerm Guide6 = new VocabularyTerm("Tempo: Change the speed of play.", "Tempo: Régler la vitesse de lecture. ", "Tempo: Abspielgeschwindigkeit einstellen. ", "");
	public static VocabularyTerm Guide7 = new VocabularyTerm("Create annotations: Create your own score by adding fingering, nuances, etc.",
		"Créer des annotations: Créer sa propre partition en ajoutant des doigtés, nuances, etc. ",
		"Anmerkungen erstellen: Seine eigene Partitur mit Hinweisen auf Fingersätze, Tonstärken usw. erstellen. ", "");

	public static VocabularyTerm Guide8 = new VocabularyTerm("Edit annotations: annotate your score. This icon will appear once a score has been created.",
		"Editer des annotations: Annoter sa partition. Cette icône apparaît lorsqu'une partition a été créée. ",
		"Anmerkungen bearbeiten: Anmerkungen auf seiner Partitur anbringen. Diese Ikone erscheint, wenn eine Partitur mit erstellt wurde. ", "");

	public static VocabularyTerm Guide9 = new VocabularyTerm("Loop: Choose a specific part of the music piece and practice. Click on one measure to select a starting point and on another measure to select an endpoint.",
		"Boucle: Choississez un passage spécifique du morceau et entraînez-vous. Cliquez sur une mesure pour sélectionner un point de départ et sur une autre mesure pour indiquer la fin. ",
		"Wiederholung: Um eine bestimmte Passage intensiv zu üben, kann diese als Schleife abgespielt werden. Wählen Sie einfach den ersten und letzten Takt, um sie festzulegen.", "");

	public static VocabularyTerm Guide10 = new VocabularyTerm("Cursor: Show / hide the score cursor.", "Curseur: Afficher / masquer le curseur de défilement. ", "Cursor: Den Cursor anzeigen / ausblenden.", "");
	public static VocabularyTerm Guide11 = new VocabularyTerm("Print your score.", "Imprimer sa partition. ", "Seine Partitur drucken. ", "");
	public static VocabularyTerm Guide12 = new VocabularyTerm("Scale: adjust the size of the scores to be the most suitable for you.",
		"Echelle: Ajustez la taille de la partition pour que cela vous convienne le mieux.  ", "Skala: Die Größe der Partitur lässt sich nach Ihren Vorlieben einstellen.  ", "");

	/// <summary>
	/// Yes and No are mixed case, in contrast to the upper-case Cancel and Delete.
	/// </summary>
	public static VocabularyTerm Yes = new VocabularyTerm("Yes", "Oui", "Ja", "はい");
	public static VocabularyTerm No = new VocabularyTerm("No", "Non", "Nein", "いいえ");

	/// <summary>
	/// WrongEmailFormat, PasswordsDontMatch and PasswordEmpty cover three separate input
	/// conditions. InvFailureText further down repeats the email wording in a term of its own.
	/// </summary>
	public static VocabularyTerm WrongEmailFormat = new VocabularyTerm(
		"Please enter a valid email address",
		"Merci d'entrer une adresse email valide",
		"Bitte geben Sie eine gültige Email Addresse ein",
		"メールアドレスが認識できません"
	);

	public static VocabularyTerm PasswordsDontMatch = new VocabularyTerm(
		"The passwords do not match",
		"Les deux mots de passe ne correspondent pas",
		"Die Passwörter stimmen nicht überein",
		"パスワードが一致しません"
	);

	public static VocabularyTerm PasswordEmpty = new VocabularyTerm(
		"Please provide a password",
		"Merci de fournir un mot de passe",
		"Bitte geben Sie Ihren Passwort ein",
		"パスワードは、空欄にできません"
	);

	/// <summary>
	/// In the Western languages, Error ends with ": ", so text appended straight after it is
	/// already separated. ErrorTitle below is the bare word, for use as a heading.
	/// </summary>
	public static VocabularyTerm Error = new VocabularyTerm("Error: ", "Erreur: ", "Fehler: ", "エラー:");

	public static VocabularyTerm ErrorTitle = new VocabularyTerm(
		"Error",
		"Erreur",
		"Fehler",
		"エラー"
	);

	/// <summary>
	/// Level and Hello end in a space, so a number or name appended to them is already separated.
	/// For example, "Level " followed by 3 gives "Level 3".
	/// </summary>
	public static VocabularyTerm Level = new VocabularyTerm("Level ", "Niveau ", "Niveau ", "レベル ");
	public static VocabularyTerm Hello = new VocabularyTerm("Hello ", "Bonjour ", "Hallo ", "こんにちは ");
	public static VocabularyTerm Buy = new VocabularyTerm("Buy", "Acheter", "Kaufen", "購入");
	public static VocabularyTerm PleaseWait = new VocabularyTerm("Please wait", "Veuillez patienter", "Bitte warten", "少々お待ち下さい。");

	/// <summary>
	/// StoreNotInitialized and CannotPurchase are single message terms without a matching title
	/// field.
	/// </summary>
	public static VocabularyTerm StoreNotInitialized = new VocabularyTerm(
		"The store has not yet been initialised",
		"La Boutique est en cours d’initialisation",
		"Der Laden ist noch nicht initialisiert",
		"データの読み込みが完了しておりません。"
	);

	public static VocabularyTerm CannotPurchase = new VocabularyTerm(
		"Cannot purchase this score",
		"Cette partition ne peut pas être achetée",
		"Diese Partitur ist zur Zeit nicht erhältlich",
		"この楽譜はご購入頂くことが出来ません。"
	);

	/// <summary>
	/// RateTitle, RateText and the three choices Rate1, Rate2 and RateCancel make up one prompt.
	/// They are five separate fields and are not grouped in code.
	/// </summary>
	public static VocabularyTerm RateTitle = new VocabularyTerm(
		"Enjoying Melvotra's interactive sheet music?",
		"Vous aimez les partitions interactives Melvotra?",
		"Haben Sie an Melvotras interaktiven Partituren Spass?",
		"トムプレイの”双方向型”楽譜をお楽しみ頂けていますか？"
	);

	public static VocabularyTerm RateText = new VocabularyTerm(
		"If you're happy with our app, we would greatly appreciate if you left a positive review on the App Store.",
		"Si vous êtes satisfait, encouragez-nous en laissant un avis positif sur l'App Store.",
		"Wenn Sie mit unserer App zufrieden sind, würden wir uns über einen positiven Kommentar im App Store freuen.",
		"トムプレイのアプリにご満足頂けている場合、Appストアのレビュー上で評価を残して頂けましたら幸いです。"
	);

	public static VocabularyTerm Rate1 = new VocabularyTerm(
		"Rate Melvotra now",
		"Notez Melvotra maintenant",
		"Ich bewerte Melvotra",
		"トムプレイを評価する"
	);

	public static VocabularyTerm Rate2 = new VocabularyTerm(
		"I have an issue with the app",
		"J'ai un problème avec l'application",
		"Ich habe ein Problem mit der App",
		"Appで問題がある"
	);

	public static VocabularyTerm RateCancel = new VocabularyTerm(
		"No, thanks",
		"Non merci ",
		"Nein danke",
		"いいえ、結構です"
	);

	/// <summary>
	/// CannotRestorePurchase and PleaseRestart are separate sentences. Either can be shown without
	/// the other.
	/// </summary>
	public static VocabularyTerm CannotRestorePurchase = new VocabularyTerm(
		"Your purchases cannot be restored",
		"Impossible de restaurer vos achats",
		"Leider kann Ihr Einkauf nicht wiederhergestellt werden",
		"ご購入頂いた物を復元することができません"
	);

	public static VocabularyTerm PleaseRestart = new VocabularyTerm(
		"Please close the app completely and re-launch it",
		"Merci de fermer complètement l'application et de la redémarrer",
		"Bitte schließen Sie die App und starten Sie sie erneut",
		"一旦アプリを完全に閉じ、改めて起動させて下さい"
	);

	/// <summary>
	/// ScoreAlreadyBoughtTitle and ScoreAlreadyBoughtMsg are a heading and body pair.
	/// </summary>
	public static VocabularyTerm ScoreAlreadyBoughtTitle = new VocabularyTerm(
		"You have already purchased this score",
		"Vous avez déjà acheté cette partition",
		"Diese Partitur haben Sie bereits gekauft",
		"こちらの楽譜は既にご購入頂いております"
	);

	public static VocabularyTerm ScoreAlreadyBoughtMsg = new VocabularyTerm(
		"Look for it in your score library",
		"Vous pouvez la trouver dans votre bibliothèque de partitions",
		"Sie finden sie in Ihrer Partiturenbibliothek",
		"楽譜ライブラリー上で探してみて下さい"
	);

	/// <summary>
	/// Download/Downloaded and Import/Imported are action and done-state label pairs, one field per
	/// state.
	/// </summary>
	public static VocabularyTerm Download = new VocabularyTerm("Download", "Télécharger", "Herunterladen", "ダウンロード");
	public static VocabularyTerm Downloaded = new VocabularyTerm("Downloaded", "Téléchargé", "Heruntergeladen", "ダウンロード済み");
	public static VocabularyTerm Import = new VocabularyTerm("Import", "Importer", "Import", "インポート");
	public static VocabularyTerm Imported = new VocabularyTerm("Imported", "Importé", "Importiert", "インポート済み");
	/// <summary>
	/// PercentsLoaded begins with "%" and a space, so it reads correctly only after a number: 42
	/// followed by it gives "42% loaded". The same English text is stored for all four languages.
	/// </summary>
	public static VocabularyTerm PercentsLoaded = new VocabularyTerm("% loaded", "% loaded", "% loaded", "% loaded");
	public static VocabularyTerm Restore = new VocabularyTerm("Restore", "Restaurer", "Wiederherstellen", "復元");
	public static VocabularyTerm Free = new VocabularyTerm("Free", "Gratuit", "Frei", "無料");
	/// <summary>
	/// BundleDiscount1 and BundleDiscount2 bracket a number, so the order must be part one, number,
	/// part two. With 20 between them, the English reads "Save 20%".
	/// </summary>
	public static VocabularyTerm BundleDiscount1 = new VocabularyTerm(
		"Save ",
		"",
		"",
		""
	);

	public static VocabularyTerm BundleDiscount2 = new VocabularyTerm(
		"%",
		"% de rabais",
		"% Rabatt",
		"% オフ"
	);

	public static VocabularyTerm ChooseYourLevel = new VocabularyTerm(
		"Choose your level",
		"Sélectionnez votre niveau",
		"Wählen Sie Ihr Niveau",
		"貴方のレベルを選択する"
	);

	public static VocabularyTerm ChooseYourInstrument = new VocabularyTerm(
		"Choose your instrument",
		"Choisissez votre instrument",
		"Wählen Sie Ihr Instrument",
		"楽器を選択"
	);


	/// <summary>
	/// DownloadInProgressTitle and DownloadingBundleTitle further down have the same English text
	/// but are distinct fields with different German wording.
	/// </summary>
	public static VocabularyTerm DownloadInProgressTitle = new VocabularyTerm(
		"Download in progress",
		"Téléchargement en cours",
		"Download in Arbeit",
		"ダウンロード中"
	);

	public static VocabularyTerm DownloadInProgressText = new VocabularyTerm(
		"Your purchase is being downloaded. ",
		"Votre achat est en train d'être téléchargé. ",
		"Ihr Einkauf wird gerade heruntergeladen.",
		"ご購入頂いたものがダウンロードされています"
	);

	public static VocabularyTerm CannotPerformAction = new VocabularyTerm(
		"Cannot perform this action",
		"Cannot perform this action",
		"Cannot perform this action",
		"Cannot perform this action"
	);

	/// <summary>
	/// SubscriptionExpiredTitle/Text and LoginForSubTitle/Text are two heading and body pairs.
	/// </summary>
	public static VocabularyTerm SubscriptionExpiredTitle = new VocabularyTerm(
		"Subscription expired",
		"Abonnement expiré",
		"Abonnement abgelaufen",
		"サブクスリプションの有効期限が切れています"
	);

	public static VocabularyTerm SubscriptionExpiredText = new VocabularyTerm(
		"You are no longer subscribed to Melvotra. Change your subscription plan to access your scores.",
		"Pour accéder à vos partitions, renouvellez votre abonnement dans le menu \"mon compte\"",
		"Sie haben Melvotra nicht mehr abonniert. Erneuern Sie Ihr Abonnement, um auf Ihre Partituren zugreifen zu können.",
		"もう、貴方はMelvotraをサブスクライブしていません。あなたのサブスクリプションを変更し、あなたの楽譜にアクセスする。"
	);

	public static VocabularyTerm LoginForSubTitle = new VocabularyTerm(
		"Connect to your account",
		"Connectez-vous à votre compte",
		"Verbinden Sie sich mit Ihrem Konto",
		"貴方のアカウントに接続する"
	);

	public static VocabularyTerm LoginForSubText = new VocabularyTerm(
		"Connect to your Melvotra account in the \"My account\" menu to access your subscription",
		"Connectez-vous à votre compte Melvotra dans le menu \"Mon compte\" pour accéder à l'offre d'abonnement",
		"Verbinden Sie Sich mit Ihrem Melvotra-Konto über das \"Mein Konto\" Menü, um auf Ihr Abonnement zuzugreifen",
		"メニュー上の”マイ・アカウント”で、貴方のMelvotraアカウントに接続し、貴方のサブスクリプションにアクセスする"
	);

	/// <summary>
	/// YouSave1 and YouSave2 wrap an amount. English, French and German keep their words in the
	/// first part and Japanese in the second, because the Japanese phrase follows the amount.
	/// </summary>
	public static VocabularyTerm YouSave1 = new VocabularyTerm(
		"You save",
		"Vous économisez",
		"Sie sparen",
		""
	);

	public static VocabularyTerm YouSave2 = new VocabularyTerm(
		"",
		"",
		"",
		"節約できます"
	);

	/// <summary>
	/// GPCheckmark4 is the only GP term with no R, S, T or V suffix and the only checkmark numbered
	/// 4. The suffixed families skip that number.
	/// </summary>
	public static VocabularyTerm GPCheckmark4 = new VocabularyTerm(
		"Available on all your devices (tablets, PC and Mac)",
		"Accessible sur tous vos appareils (tablettes, PC et Mac)",
		"Auf allen Ihren Geräten erhältlich (Tablets, PC und Mac)",
		"全てのデバイス(iPad, Android タブレット、PC、Mac)でご利用頂けます"
	);

	/// <summary>
	/// The GP terms form families by suffix R, S, T and V, each with Text1, Text2 and numbered
	/// checkmarks. R and T have the same English texts, T has no Checkmark2 pair, and S and V carry
	/// their own offer wording.
	/// </summary>
	public static VocabularyTerm GPText1R = new VocabularyTerm(
		"Premium Subscription",
		"Abonnement Premium",
		"Premiumabonnement",
		"プレミアム・サブスクリプション"
	);

	public static VocabularyTerm GPText2R = new VocabularyTerm(
		"Become a Premium Member and enjoy a number of benefits: ",
		"Devenez Membre Premium et profitez de nombreux avantages : ",
		"Werden Sie ein Premiummitglied und freuen Sie sich über diverse Vorteile:",
		"プレミアムメンバーになり、数々の特典を楽しみましょう。"
	);

	public static VocabularyTerm GPCheckmark1R = new VocabularyTerm(
		"Unlimited access to our entire catalogue",
		" Accès illimité à tout notre catalogue",
		"Unbegrenzter Zugang zu unserem kompletten Katalog",
		"私たちの全てのカタログへの無制限アクセス"
	);



	/// <summary>
	/// GPCheckmark2R_1 and _2 bracket a monthly price. English part one ends in "for " and part two
	/// starts with "/month", so 9.99 placed between them gives "...for 9.99/month". In Japanese,
	/// the second part carries the closing phrase.
	/// </summary>
	public static VocabularyTerm GPCheckmark2R_1 = new VocabularyTerm("Over 10,000 of scores, all for ", "Plus de 10'000 partitions pour ",
		"Über 10.000 Partituren für ", "10,000以上の楽譜を、月額");

	public static VocabularyTerm GPCheckmark2R_2 = new VocabularyTerm("/month", "/mois", "/Monat", "でお楽しみ頂けます。");
	public static VocabularyTerm GPCheckmark3R = new VocabularyTerm(
		"Two hundred new scores added each week",
		"Deux-cents nouvelles partitions mises en ligne par semaine",
		"Zweihundert neue Partituren werden wöchentlich hinzugefügt",
		"毎週、200の新しい楽譜が追加されます。"
	);

	public static VocabularyTerm GPCheckmark5R = new VocabularyTerm(
		"Special privileges: priority access to customer service, on-demand sheet music production*, exclusive promotions",
		"Privilèges particuliers : accès prioritaire au service client, \nproduction de partitions sur demande*, offres exclusives",
		"Spezielle Privilegien: bevorzugte Behandlung vom Kundensupport, Musikpartiturproduktion nach Wunsch*, exklusive Angebote",
		"特待：カスタマーサービス、オンデマンド楽譜製造リクエスト *への優待アクセス、会員限定プロモーション"
	);

	public static VocabularyTerm GPText1S = new VocabularyTerm(
		"Premium Subscription with student discount",
		"Abonnement Premium avec rabais élèves",
		"Premiumabonnement mit Studentenrabatt",
		"プレミアム・サブスクリプション"
	);

	public static VocabularyTerm GPText2S = new VocabularyTerm(
		"Become a Premium Member and enjoy a number of benefits:",
		"Devenez Membre Premium et profitez de nombreux avantages : ",
		"Werden Sie ein Premiummitglied und freuen Sie sich über diverse Vorteile:",
		"プレミアム・メンバーになり、数々の特典をお楽しみください："
	);

	public static VocabularyTerm GPCheckmark1S = new VocabularyTerm(
		"Unlimited access to our entire catalogue",
		"Accès illimité à tout notre catalogue",
		"Unbegrenzter Zugang zu unserem kompletten Katalog",
		"私たちの全カタログへの無制限アクセス"
	);


	/// <summary>
	/// The student pair uses the same split as the R pair, with the student wording in part one.
	/// </summary>
	public static VocabularyTerm GPCheckmark2S_1 = new VocabularyTerm("Special offer for students: over 10,000 scores for ",
		"Rabais spécial élève: plus de 10'000 partitions pour ", "Spezielles Angebot für Studenten: Über 10,000 Partituren für ",
		"生徒のためのスペシャル・オファー：10,000以上の楽譜を、月々");

	public static VocabularyTerm GPCheckmark2S_2 = new VocabularyTerm("/month", "/mois", "/Monat", "");
	public static VocabularyTerm GPCheckmark3S = new VocabularyTerm(
		"Two hundred new scores added each week",
		"Deux-cents nouvelles partitions mises en ligne par semaine ",
		"Zweihundert neue Partituren werden wöchentlich hinzugefügt",
		"毎週追加される200の新しい楽譜をお楽しみ頂けます"
	);

	public static VocabularyTerm GPCheckmark5S = new VocabularyTerm(
		"Special privileges: priority access to customer service, on-demand sheet music production*, exclusive promotions",
		"Privilèges particuliers : accès prioritaire au service client, \nproduction de partitions sur demande*, offres et promotions exclusives",
		"Spezielle Privilegien: bevorzugte Behandlung vom Kundensupport, Musikpartiturproduktion nach Wunsch*, exklusive Angebote",
		"特別優待：カスタマーサービスへの優先アクセス、 オンデマンド楽譜製造リクエスト、会員限定プロモーション "
	);

	public static VocabularyTerm GPText1T = new VocabularyTerm(
		"Premium Subscription",
		"Abonnement Premium",
		"Premiumabonnement",
		"プレミアム・サブスクリプション"
	);

	public static VocabularyTerm GPText2T = new VocabularyTerm(
		"Become a Premium Member and enjoy a number of benefits: ",
		"Devenez Membre Premium et profitez de nombreux avantages : ",
		"Werden Sie ein Premiummitglied und freuen Sie sich über diverse Vorteile:",
		"プレミアムメンバーになり、数々の特典を楽しみましょう。"
	);

	public static VocabularyTerm GPCheckmark1T = new VocabularyTerm(
		"Unlimited access to our entire catalogue",
		" Accès illimité à tout notre catalogue",
		"Unbegrenzter Zugang zu unserem kompletten Katalog",
		"私たちの全てのカタログへの無制限アクセス"
	);

	public static VocabularyTerm GPCheckmark3T = new VocabularyTerm(
		"Two hundred new scores added each week",
		"Deux-cents nouvelles partitions mises en ligne par semaine",
		"Zweihundert neue Partituren werden wöchentlich hinzugefügt",
		"毎週、200の新しい楽譜が追加されます。"
	);

	public static VocabularyTerm GPCheckmark5T = new VocabularyTerm(
		"Special privileges: priority access to customer service, on-demand sheet music production*, exclusive promotions",
		"Privilèges particuliers : accès prioritaire au service client, \nproduction de partitions sur demande*, offres exclusives",
		"Spezielle Privilegien: bevorzugte Behandlung vom Kundensupport, Musikpartiturproduktion nach Wunsch*, exklusive Angebote",
		"特待：カスタマーサービス、オンデマンド楽譜製造リクエスト *への優待アクセス、会員限定プロモーション"
	);

	public static VocabularyTerm GPText1V = new VocabularyTerm(
		"Subscription for Partner Teacher",
		"Abonnement Premium pour Professeur Partenaire",
		"Abonnement für Partner-Lehrer",
		"パートナー先生のためのプレミアム・サブスクリプション"
	);

	public static VocabularyTerm GPText2V = new VocabularyTerm(
		"Become a Premium Member and enjoy a number of benefits:",
		"Devenez Membre Premium et profitez de nombreux avantages : ",
		"Werden Sie ein Premiummitglied und freuen Sie sich über diverse Vorteile:",
		"プレミアム・メンバーになり、数々の特典をお楽しみください："
	);

	public static VocabularyTerm GPCheckmark1V = new VocabularyTerm("Unlimited access to our entire catalogue",
		"Accès illimité à tout notre catalogue", "Unbegrenzter Zugang zu unserem kompletten Katalog", "私たちの全カタログへの無制限アクセス");

	/// <summary>
	/// The teacher pair uses the same split again. Its German part one omits the teacher wording
	/// that the other languages carry.
	/// </summary>
	public static VocabularyTerm GPCheckmark2V_1 = new VocabularyTerm("Special offer for Partner Teachers: over 10,000 scores for ",
		"Offre spéciale Professeurs: plus de 10'000 partitions pour ", "Über 10,000 Partituren, alles für ",
		"パートナー先生のためのスペシャル・オファー：10,000以上の楽譜を、月々");

	public static VocabularyTerm GPCheckmark2V_2 = new VocabularyTerm("/month", "/mois", "/Monat", "");
	public static VocabularyTerm GPCheckmark3V = new VocabularyTerm("Two hundred new scores added each week ",
		"Deux-cents nouvelles partitions mises en ligne par semaine ", "Zweihundert neue Partituren werden wöchentlich hinzugefügt",
		"毎週追加される200の新しい楽譜をお楽しみ頂けます");

	/// <summary>
	/// GPCheckmark5V ends its English and French lists with recital support where 5R, 5S and 5T end
	/// with exclusive promotions.
	/// </summary>
	public static VocabularyTerm GPCheckmark5V = new VocabularyTerm(
		"Special privileges: priority access to customer service, on-demand sheet music production*, technical support for student recital organizing",
		"Privilèges particuliers : accès prioritaire au service client, \nproduction de partitions sur demande*, support technique pour \nl'organisation d'auditions avec vos élèves",
		"Spezielle Privilegien: bevorzugte Behandlung vom Kundensupport, Partiturproduktion nach Wunsch*, exklusive Angebote",
		"特別優待：カスタマーサービスへの優先アクセス、 オンデマンド楽譜製造リクエスト、 生徒のリサイタルをオーガナイズされる際のテクニカル・サポート"
	);

	public static VocabularyTerm SaveMoneyGoPremium = new VocabularyTerm(
		"Save money. Go Premium",
		"Economisez. Devenez Premium",
		"Sparen Sie Geld. Nehmen Sie Premium",
		"節約し、プレミアム会員になる"
	);

	/// <summary>
	/// MANoInternetTitle and MANoInternetText are a heading and body pair, separate from
	/// NoInternetTitle and NoInternetMsg near the top.
	/// </summary>
	public static VocabularyTerm MANoInternetTitle = new VocabularyTerm(
		"Internet connection required",
		"Connexion internet requise",
		"Es ist eine Intermetverbindung erforderlich",
		"インターネット接続が必要です"
	);

	public static VocabularyTerm MANoInternetText = new VocabularyTerm(
		"You must be conencted to the internet to access your account",
		"Vous devez être connecté à internet pour accéder à votre compte",
		"Sie müssen mit dem Internet verbunden sein, um auf Ihr Konto zugreifen zu können",
		"貴方のアカウントにアクセスするためには、インターネットに接続する必要があります"
	);

	/// <summary>
	/// MAText1R1 and MAText1R2 wrap the monthly price like GPCheckmark2R. In Japanese, part one
	/// holds only the "monthly" word and part two holds the rest.
	/// </summary>
	public static VocabularyTerm MAText1R1 = new VocabularyTerm("Access to over 10,000 scores for ", "Accédez à plus de 10'000 partitions pour ",
		"Haben Sie Zugriff auf über 10.000 Partituren für ", "月々");

	public static VocabularyTerm MAText1R2 = new VocabularyTerm("/month", "/mois", "/Monat", "で10,000以上の楽譜にアクセス");
	/// <summary>
	/// MAText1S and MAText1V below carry the amount and currency inside the text, so nothing is
	/// inserted and a price change means editing all four strings of each.
	/// </summary>
	public static VocabularyTerm MAText1S = new VocabularyTerm("Student offer: Access more than 10,000 scores for EUR 7.99/month",
		"Offre élève: Accédez à plus de 10'000 partitions pour EUR 7.99/mois", "Studenten Angebot: Zugang zu mehr als 10.000 Partituren für EUR 7,99/Monat",
		"生徒のためのオファー： 月間7.99ユーロで10,000以上の楽譜にアクセス");

	public static VocabularyTerm MAText21S = new VocabularyTerm(
		"Student account",
		"Compte élève",
		"Studenten-Konto",
		"生徒のアカウント"
	);

	public static VocabularyTerm MAText22S = new VocabularyTerm(
		"Your student account is verified",
		"Votre compte élève est validé",
		"Ihr Studenten-Konto ist verifiziert",
		"あなたの生徒のアカウントが確認されました"
	);

	/// <summary>
	/// MAText231S and MAText232S bracket a name. Part one ends in a space and part two begins with
	/// one, so "Your teacher " + name + " has invited you..." reads with single spaces.
	/// </summary>
	public static VocabularyTerm MAText231S = new VocabularyTerm(
		"Your teacher ",
		"Votre professeur ",
		"Ihr Lehrer ", "あなたの先生"
	);

	public static VocabularyTerm MAText232S = new VocabularyTerm(
		" has invited you to Melvotra. This invitation gives you a discount on the subscription as well as several other benefits. ",
		" vous a invité à utiliser Melvotra. Cette invitation vous donne accès à un rabais sur l'abonnement, ainsi qu'à d'autres avantages.",
		" hat Sie zu Melvotra eingeladen. Diese Einladung offeriert Ihnen einen Rabatt auf das Abonnement sowie etliche andere Vorteile.",
		"が貴方をMelvotraに招待しました。この招待によって、数々の特典と共に、サブスクリプション割引を受けることができます。"
	);

	/// <summary>
	/// The T terms and the V terms describe two states of a teacher account. T holds the
	/// not-yet-verified texts and V the verified ones, all as separate fields.
	/// </summary>
	public static VocabularyTerm MAText21T = new VocabularyTerm(
		"Partner Teacher account",
		"Compte Professeur Partenaire",
		"Partner-Lehrer Konto",
		"パートナー先生のアカウント"
	);

	public static VocabularyTerm MAText22T = new VocabularyTerm(
		"Your account is not yet verified",
		"Votre compte n'est pas encore validé",
		"Ihr Konto wurde noch nicht verifiziert",
		"あなたのアカウントは未だ確認されていません"
	);

	public static VocabularyTerm MAText23T = new VocabularyTerm(
		"By verifying your Partner Teacher account, you benefit from a discount on our subscription offer and a number of other benefits.",
		"En validant votre compte de Professeur Partenaire, vous bénéficierez d'un rabais sur notre offre d'abonnement et de nombreux autres privilèges.",
		"Indem Sie Ihr Partner-Lehrer Konto verifizieren, profitieren Sie von einem Rabatt auf unser Abonnementsangebot und einer Anzahl von anderen Vorteilen.",
		"あなたのパートナー先生のアカウントを確認することによって、サブスクリプションでの割引や、数々の特典が適用されます。"
	);

	public static VocabularyTerm MAText1V = new VocabularyTerm(
		"Partner Teacher Offer: Access more than 10,000 scores for EUR 7.99/month",
		"Offre Professeur Partenaire: Accédez à plus de 10'000 partitions pour EUR 7.99/mois",
		"Partner-Lehrer Angebot: Zugang zu mehr als 10.000 Partituren für EUR 7,99/Monat",
		"パートナー先生のためのオファー： 月間7.99ユーロで10,000以上の楽譜にアクセス"
	);

	public static VocabularyTerm MAText22V = new VocabularyTerm(
		"Your account is verified",
		"Votre compte est validé",
		"Ihr Konto wurde verifiziert",
		"あなたのアカウントが確認されました"
	);

	public static VocabularyTerm MAText23V = new VocabularyTerm(
		"As a Partner Teacher your subscription discount has now been applied. You can now invite your students to enjoy the same discount and other advantages.",
		"Vous bénéficiez maintenant du rabais pour Professeur Partenaire sur l'offre d'abonnement et pouvez inviter vos élèves afin qu'ils bénéficient du même rabais et d'autres avantages",
		"Als Partner-Lehrer haben Sie nun Ihren Abonnementsrabatt erhalten. Sie können jetzt Ihre Studenten einladen denselben Rabatt und andere Vorteile zu geniessen.",
		"パートナー先生として、サブスクリプション割引が適用されました。貴方の生徒が同じ割引を利用したりその他優待を受けられるよう、生徒をご招待頂くことが可能です。"
	);

	/// <summary>
	/// ImportWebSuccessiOSText and ImportWebSuccessAndroidText share this title and differ only in
	/// the device they name. Choosing between them by platform is not done in this class.
	/// </summary>
	public static VocabularyTerm ImportWebSuccessTitle = new VocabularyTerm(
		"Import successful",
		"Importation réussie",
		"Import erfolgreich",
		"インポートが完了しました"
	);

	public static VocabularyTerm ImportWebSuccessiOSText = new VocabularyTerm(
		"Your purchases from our website were successfully imported on to your iPad.",
		"Vos achats effectués sur notre site ont été importé avec succès sur votre iPad",
		"Ihre auf unserer Website getätigten Einkäufe wurden erfolgreich auf Ihrem iPad importiert",
		"Melvotraのウェブサイトからご購入頂いた楽譜が、無事にあなたのiPadにインポートされました。"
	);

	public static VocabularyTerm ImportWebSuccessAndroidText = new VocabularyTerm(
		"Your purchases from our website were successfully imported on to your tablet.",
		"Vos achats effectués sur notre site ont été importé avec succès sur votre tablette Android",
		"Ihre auf unserer Website getätigten Einkäufe wurden erfolgreich auf Ihrem Android-Tablet importiert",
		"Melvotraのウェブサイトからご購入頂いた楽譜が、無事にあなたのタブレットにインポートされました。"
	);

	public static VocabularyTerm ExportWebSuccessTitle = new VocabularyTerm(
		"Export successful",
		"Exportation réussie",
		"Erfolgreicher Export",
		"輸出成功"
	);

	public static VocabularyTerm ExportWebSuccessText = new VocabularyTerm(
		"Your purchases were successfully exported. You can now access them on your computer by logging in to your Melvotra account on melvotra.com",
		"Vos achats ont été exportés avec succès. Vous pouvez maintenant y accéder sur votre ordinateur en vous connectant sur votre site internet melvotra.com",
		"Ihre Einkäufe wurden erfolgreich exportiert. Sie können jetzt auf Ihrem Computer auf diese zugreifen, indem Sie sich bei melvotra.com anmelden.\n",
		"あなたの購入は正常にエクスポートされました"
	);

	/// <summary>
	/// InvSuccessTitle/Text and InvFailureTitle/Text are two heading and body pairs. The status
	/// words inside InvSuccessText are enclosed in escaped double quotes.
	/// </summary>
	public static VocabularyTerm InvSuccessTitle = new VocabularyTerm(
		"Invitation sent",
		"Invitation envoyée",
		"Einladung verschickt",
		"招待が送られました"
	);

	public static VocabularyTerm InvSuccessText = new VocabularyTerm(
		"An invitation has been sent via email to your student. Once your student opens the app, their status will go from \"Pending\" to \"Active\"",
		"Une invitation a été envoyée par e-mail à votre élève. Lorsque votre élève démarrera l'application pour la première fois, son statut passera de \"En attente\" à \"Actif\"",
		"Eine Einladung wurde per E-Mail an Ihren Studenten versandt. Sobald Ihr Student die App öffnet, wird dessen Status von \"Anhängig\" auf \"Aktiv\" wechseln.",
		"招待がEメールにて貴方の生徒に送られました。貴方の生徒が一旦アプリを開けると、ステータスが”保留”から”有効”に変わります。"
	);

	public static VocabularyTerm InvFailureTitle = new VocabularyTerm(
		"Incorrect data",
		"Données incorrectes ",
		"Fehlerhafte Daten",
		"不正確なデータ"
	);

	public static VocabularyTerm InvFailureText = new VocabularyTerm(
		"Enter a valid email address",
		"Merci d'entrer une adresse e-mail valide",
		"Geben Sie eine gültige E-Mail Adresse ein",
		"有効なEメールアドレスを送る"
	);

	/// <summary>
	/// IncorrectDataTitle and IncorrectDataText are a general form-check pair, distinct from the
	/// invitation failure texts above.
	/// </summary>
	public static VocabularyTerm IncorrectDataTitle = new VocabularyTerm(
		"Incorrect or incomplete data",
		"Données incorrectes ou incomplètes",
		"Fehlerhafte oder unvollständige Daten",
		"不正確、または不完全なデータ"
	);

	public static VocabularyTerm IncorrectDataText = new VocabularyTerm(
		"Please check that all fields are filled out correctly",
		"Contrôlez que tous les champs sont bien remplis",
		"Bitte überprüfen Sie, dass alle Felder korrekt ausgefüllt sind",
		"全ての項目が正確なデータで入力されているか確認して下さい"
	);

	public static VocabularyTerm PrintSubTitle = new VocabularyTerm(
		"Printing",
		"Impression en cours",
		"Drucken",
		"印刷"
	);

	/// <summary>
	/// PrintSubText1, 2 and 3 frame a count and a date. With 5 and a date, English reads "You can
	/// print 5 more scores until" and then the date. German reads "Sie können 5 weitere Partituren
	/// bis", the date, then " drucken", with part three supplying the verb.
	/// </summary>
	public static VocabularyTerm PrintSubText1 = new VocabularyTerm("You can print ", "Il vous reste ",
		"Sie können ", "");

	public static VocabularyTerm PrintSubText2 = new VocabularyTerm(" more scores until ", " impressions de partitions disponibles jusqu'au ",
		" weitere Partituren bis ", "つ以上の楽譜を");

	public static VocabularyTerm PrintSubText3 = new VocabularyTerm("", "", " drucken", "迄に印刷できます");

	/// <summary>
	/// PrintSubFirstText1 and 2 frame one count. With 3 between them, English reads "With your
	/// subscription, you can print 3 scores every month."
	/// </summary>
	public static VocabularyTerm PrintSubFirstText1 = new VocabularyTerm("With your subscription, you can print ",
		"Avec votre abonnement, vous avez ", "Mit Ihrem Abonnement können Sie jeden Monat ", "あなたのサブスクリプションプランでは、毎月 ");

	public static VocabularyTerm PrintSubFirstText2 = new VocabularyTerm(" scores every month.", " impressions disponibles chaque mois.",
		" Partituren ausdrucken.", " つの楽譜を印刷できます");

	/// <summary>
	/// FilterComposer, FilterStyle, FilterLevel, FilterInstrument and FilterSong, plus Recent, are
	/// six independent label fields. Adding a filter means adding another field.
	/// </summary>
	public static VocabularyTerm FilterComposer = new VocabularyTerm(
		"Composer",
		"Compositeur",
		"Komponist",
		"作曲家"
	);

	public static VocabularyTerm FilterStyle = new VocabularyTerm(
		"Music style",
		"Style de musique",
		"Musikrichtung",
		"ジャンル"
	);

	public static VocabularyTerm FilterLevel = new VocabularyTerm("Difficulty", "Difficulté",
		"Schwierigkeit", "難易度");

	public static VocabularyTerm FilterInstrument = new VocabularyTerm("Instrument", "Instrument", "Instrument", "楽器");
	public static VocabularyTerm FilterSong = new VocabularyTerm("Music piece", "Pièce", "Musikstück", "音楽作品");
	public static VocabularyTerm Recent = new VocabularyTerm("Recently used", "Utilisé récemment", "Zuletzt genutzt", "新着");

	public static VocabularyTerm AppUpdateDefault = new VocabularyTerm(
		"Please download the latest version of Melvotra to use the app",
		"Merci de télécharger la dernière mise à jour de Melvotra pour pouvoir utiliser l'application",
		"Bitte laden Sie die aktuellste Version von Melvotra herunter, um die App zu nutzen.",
		"Melvotraの最新版アプリをダウンロードして下さい"
	);

	/// <summary>
	/// DownloadingBundleTitle pairs with DownloadingBundleText. It is separate from
	/// DownloadInProgressTitle above, whose German differs.
	/// </summary>
	public static VocabularyTerm DownloadingBundleTitle = new VocabularyTerm(
		"Download in progress",
		"Téléchargement en cours",
		"Herunterladen in Arbeit",
		"ダウンロードが進行中です"
	);

	public static VocabularyTerm DownloadingBundleText = new VocabularyTerm(
		"Your collection is currently being downloaded. This can take up to a minute.",
		"Notre collection est en cours de téléchargement. Cela peut prendre jusqu'à une minute",
		"Ihre Kollektion wird gerade heruntergeladen. Dies kann bis zu einer Minute dauern.",
		"ご購入頂いたコレクションはただ今ダウンロードされています。ダウンロードが完了するまで1分ほどお時間がかかることがあります。\uFEFF"
	);

	public static VocabularyTerm ManageMyDevices = new VocabularyTerm(
		"Manage my devices",
		"Gérer mes appareil",
		"Meine Geräte verwalten",
		"自分 の デバイス を 管理 する"
	);


	public static VocabularyTerm SSLError = new VocabularyTerm(
		"Certificate not valid, please contact Melvotra for help.",
		"Certificat non valide, contactez Melvotra pour que nous vous aidions.",
		"Certificate not valid, please contact Melvotra for help.",
		"Certificate not valid, please contact Melvotra for help."
	);

	public static VocabularyTerm ContactMelvotra = new VocabularyTerm(
		"Please contact Melvotra for help.",
		"Contactez Melvotra pour que nous vous aidions.",
		"Please contact Melvotra for help.",
		"Please contact Melvotra for help."
	);


	/// <summary>
	/// Read only by the two getters, which fill it first if no setter has run. The enum's default
	/// value is therefore never returned before a language has been chosen.
	/// </summary>
	private static LANGUAGE_CODE CurrentLanguage;

	/// <summary>
	/// Maps Application.systemLanguage to one of the four languages and marks the choice as made.
	/// It does not check the flag itself, so calling it after a setter would overwrite that choice;
	/// both getters call it only while the flag is false.
	/// </summary>
	static void GetDefaultData()
	{
		// test on device own language but only if no language has been initialized
		switch (Application.systemLanguage)
		{
			case SystemLanguage.French:
				CurrentLanguage = LANGUAGE_CODE.Fr;
				break;

			case SystemLanguage.German:
				CurrentLanguage = LANGUAGE_CODE.De;
				break;

			case SystemLanguage.Japanese:
				CurrentLanguage = LANGUAGE_CODE.Ja;
				break;

			// Every other system language falls here and yields English, for instance
			// SystemLanguage.Spanish or SystemLanguage.Unknown.
			default:
				CurrentLanguage = LANGUAGE_CODE.En;
				break;
		}

		// Setting the flag stops later getter calls from reading the device language again. The
		// call below passes the value just chosen through the LANGUAGE_CODE overload, which stores
		// the same value and flag once more.
		Initialized = true;
		SetLanguageCode(CurrentLanguage);
	}

	/// <summary>
	/// The first call picks the language from the device if none has been set. Later calls return
	/// whatever was set last.
	/// </summary>
	public static LANGUAGE_CODE GetCurrentLangCode()
	{
		// This runs only on the first call. If a setter ran earlier, the flag is already true, so
		// that choice is kept and the device language is never read.
		if (!Initialized)
		{
			GetDefaultData();
		}

		return CurrentLanguage;
	}

	/// <summary>
	/// Returns the current language as a lowercase two-letter code, filling it from the device
	/// first, just as GetCurrentLangCode does. The string overload of SetLanguageCode accepts every
	/// code returned here, so En, Fr, De and Ja survive a round trip.
	/// </summary>
	public static string GetCurrentWebLangCode()
	{
		if (!Initialized)
		{
			GetDefaultData();
		}

		switch (CurrentLanguage)
		{
			case LANGUAGE_CODE.En:
				return ("en");

			case LANGUAGE_CODE.Fr:
				return ("fr");

			case LANGUAGE_CODE.De:
				return ("de");

			case LANGUAGE_CODE.Ja:
				return ("ja");

			// Reached only by a LANGUAGE_CODE value outside the four cases above, such as one cast
			// from an integer. It is reported as "en", so passing the result to SetLanguageCode
			// stores En rather than the original value.
			default:
				return ("en");
		}
	}

	/// <summary>
	/// Matching is exact and case-sensitive. "fr" gives Fr, but "FR", "fr-FR" or " fr" fall to the
	/// default and give En. A null argument also reaches the default, because a C# switch on a null
	/// string selects default, so this overload never throws on its input.
	/// </summary>
	public static void SetLanguageCode(string webLang)
	{
		LANGUAGE_CODE newLang;

		switch (webLang)
		{
			case "fr":
				newLang = LANGUAGE_CODE.Fr;
				break;

			case "de":
				newLang = LANGUAGE_CODE.De;
				break;

			case "ja":
				newLang = LANGUAGE_CODE.Ja;
				break;

			default:
				newLang = LANGUAGE_CODE.En;
				break;
		}

		// This sets Initialized, so the choice is not replaced by the system language on the next
		// getter call.
		Initialized = true;
		CurrentLanguage = newLang;
	}

	/// <summary>
	/// Stores the value as given, with no range check. A cast integer outside the named members is
	/// kept, and GetCurrentWebLangCode later reports it as "en".
	/// </summary>
	public static void SetLanguageCode(LANGUAGE_CODE lang)
	{
		Initialized = true;
		CurrentLanguage = lang;
	}
}
