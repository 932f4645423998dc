/*
 * Supplies the content of a short tutorial guide for each song type: a list of recap titles and,
 * for each slide, a localized text, a tutorial video name, an optional prefab for extra texts and
 * an optional texture. Every per-slide getter takes the same (type, slideId, songId) triple, so
 * slide n of a type means the same slide in all four: Rythm uses 0 to 3, Read 0 to 5, Sing 0 to 4
 * and Poly 0 to 2. A slide or type outside these ranges yields null, or an empty string for the
 * video name. The textures and prefabs come from the component's serialized fields, and songId
 * only changes Read slide 1.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// It is a MonoBehaviour so that its textures and prefabs can be assigned on a scene object. The
/// getters write no fields and keep no state between calls, so they can be called in any order and
/// any number of times; the video getter also reads the current language through VOCABULARY.
/// </summary>
public class MTStudioGuideDataBehaviour : MonoBehaviour
{
	/// <summary>
	/// These are the welcome-slide images, one per song type. GetSlideTexture returns each of them
	/// for slide 0 of the matching type: TextureRythm for Rythm, TextureRead for Read, and so on.
	/// </summary>
	public Texture2D TextureRythm;
	public Texture2D TextureRead;
	public Texture2D TextureSing;
	public Texture2D TexturePoly;
	/// <summary>
	/// TextureClap and TextureTap are shared between types. They are returned for exactly the same
	/// slides as TextsContainerClapPrefab and TextsContainerTapPrefab respectively, so an image and
	/// its container prefab always come as a pair.
	/// </summary>
	public Texture2D TextureClap;
	public Texture2D TextureTap;
	/// <summary>
	/// These are the prefabs handed out by GetSlideTextsContainerPrefab. If one is left unassigned
	/// in the Inspector, the getter's result tests equal to null for those slides too, the same
	/// value it uses for 'no container'.
	/// </summary>
	public RectTransform TextsContainerClapPrefab;
	public RectTransform TextsContainerTapPrefab;

	/// <summary>
	/// Builds the short recap titles for a song type, in display order. Each type's list has one
	/// entry fewer than that type has slides in GetSlideText: 3 of 4 for Rythm, 5 of 6 for Read, 4
	/// of 5 for Sing and 2 of 3 for Poly. Each term here gets seven language variants, while the
	/// slide texts pass nine strings.
	/// </summary>
	public List<VocabularyTerm> GetRecapTexts(MT_SONG_TYPE type)
	{
		// A new list is made on each call, so a caller may add to it or reorder it without
		// affecting later calls.
		List<VocabularyTerm> texts=new List<VocabularyTerm>();
		switch (type)
		{
			// Rythm lists the general instructions, then the two basic techniques: tapping the
			// beat and conducting the measure.
			case MT_SONG_TYPE.Rythm:
				texts.Add(new VocabularyTerm("Instructions for the exercise", "Instructions pour l'exercice", "Übungsanleitungen", "演習の手順", "练习介绍", "Instrucciones para el ejercicio", "Instruções para o exercício"));
				texts.Add(new VocabularyTerm("Tap out the beat", "Frapper les temps ", "Zeitpunkte treffen", "基礎を学ぶ - 拍を叩く", "打拍子", "Golpea el ritmo", "Batuque o pulso"));
				texts.Add(new VocabularyTerm("Conduct the measure", "Battre la mesure", "Den Takt klopfen", "基礎を学ぶ - 拍を指揮する", "指挥小节", "Bate las medidas", "Regência do compasso"));
				return texts;
			case MT_SONG_TYPE.Read:
				// Read splits its instructions over two entries, marked (1/2) and (2/2) in every
				// language. They come before the same three technique titles that Sing uses.
				texts.Add(new VocabularyTerm("Instructions for the exercise (1/2)", "Instructions pour l'exercice (1/2)", "Übungsanleitung (1/2)", "演習の手順（1/2）", "练习介绍（1/2", "Instrucciones para el ejercicio (1/2)", "Instruções para o exercício (1/2)"));
				texts.Add(new VocabularyTerm("Instructions for the exercise (2/2)", "Instructions pour l'exercice (2/2)", "Übungsanleitung (2/2)", "演習の手順（2/2）", "练习介绍（2/2", "Instrucciones para el ejercicio (2/2)", "Instruções para o exercício (2/2)"));
				texts.Add(new VocabularyTerm("Read the notes", "Lire les notes", "Noten lesen", "音符を読む", "读音符", "Lee las notas", "Leia as notas"));
				texts.Add(new VocabularyTerm("Tap out the beat", "Frapper les temps ", "Zeitpunkte treffen", "拍を叩く", "打拍子", "Golpea el ritmo", "Batuque o pulso"));
				texts.Add(new VocabularyTerm("Conduct the measure", "Battre la mesure", "Den Takt klopfen", "基礎を学ぶ - 拍を指揮する", "指挥小节", "Bate las medidas", "Regência do compasso"));
				return texts;
			// Sing has a single instructions entry, followed by the same three technique titles as
			// Read.
			case MT_SONG_TYPE.Sing:
				texts.Add(new VocabularyTerm("Instructions for the exercise", "Instructions pour l'exercice", "Übungsanleitungen", "演習の手順", "练习介绍", "Instrucciones para el ejercicio", "Instruções para o exercício"));
				texts.Add(new VocabularyTerm("Read the notes", "Lire les notes", "Noten lesen", "音符を読む", "读音符", "Lee las notas", "Leia as notas"));
				texts.Add(new VocabularyTerm("Tap out the beat", "Frapper les temps ", "Zeitpunkte treffen", "拍を叩く", "打拍子", "Golpea el ritmo", "Batuque o pulso"));
				texts.Add(new VocabularyTerm("Conduct the measure", "Battre la mesure", "Den Takt klopfen", "基礎を学ぶ - 拍を指揮する", "指挥小节", "Bate las medidas", "Regência do compasso"));
				return texts;
			// Poly has no instructions entry. Its two titles separate two-voice rhythms from
			// rhythms with three or more voices.
			case MT_SONG_TYPE.Poly:
				texts.Add(new VocabularyTerm("Rhythms for two voices", "Rythmes à deux voix", "Rhythmen mit zwei Stimmen", "二声のリズム", "双声部的节奏", "Ritmos para dos voces", "Ritmos a duas vozes"));
				texts.Add(new VocabularyTerm("Rhythms for three or more voices", "Rythmes à trois voix ou plus", "Rhythmen mit drei oder mehr Stimmen", "三声またはそれ以上の声部のリズム", "三或多声部的节奏", "Ritmos para tres o más voces", "Ritmos para três ou mais vozes"));
				return texts;
		}
		// Reached only for a song type without a case above, so the caller gets an empty list,
		// never null.
		return texts;
	}

	/// <summary>
	/// Returns the localized text for one slide, or null when the type has no case here or slideId
	/// is outside that type's range (for example Poly with slideId 3). Every matched case returns
	/// directly, so the break after each inner switch only runs for an unmatched slideId and leads
	/// to the final null. Each term here takes nine strings, and the last one is empty in every
	/// case.
	/// </summary>
	public VocabularyTerm GetSlideText(MT_SONG_TYPE type, int slideId, int songId)
	{
		switch (type)
		{
			// Rythm has four slides: welcome, how to practise, the time-signature diagram and the
			// beat video.
			case MT_SONG_TYPE.Rythm:
				switch (slideId)
				{
				// Slide 0 of every type is a welcome slide. Its text holds a '|' between a short
				// heading and the welcome sentence, which the later slides do not have.
				case 0:
                        return new VocabularyTerm("Rhythm exercises|Welcome! In this short tutorial, we're going to explain how to practise reading rhythms.", "Exercices de rythme|Bienvenue! Nous vous expliquons dans ce court tutoriel comment entraîner les lectures rythmiques", "Rhythmusübungen|Willkommen! In dieser kurzen Anleitung erklären wir Ihnen, wie Sie die Rhythmen üben.", "リズムの演習|ようこそ！この短いガイダンスでは、 リズムを読む練習についての方法を説明します。", "节奏练习|欢迎！ 在这个简短的教程中， 我们将解释如何练习读节奏。", "Ejercicios de ritmo|¡Bienvenido! En éste corto tutorial, vamos a explicar como practicar la lectura de ritmos.", "Exercícios rítmicos|Bem-vindo! Neste pequeno tutorial, iremos explicar como praticar a leitura rítmica.", "Esercizi ritmici|Ti diamo il benvenuto! In questo breve tutorial, spiegheremo come esercitarsi sulla lettura del ritmo.", "");
					case 1:
                        return new VocabularyTerm("You can either tap out the rhythm by alternating your hands or read it aloud (saying 'pam' or 'tam') while tapping the beat or conducting with your hands.", "Vous pouvez soit frapper le rythme en alternant les mains, soit le lire à haute voix (pam ou tam) en frappant les temps ou en battant la mesure.", "Sie können die Rhythmen abwechselnd mit Ihren Händen klopfen oder laut vorlesen (zum Beispiel mit 'pam' oder 'tam') während Sie die Zeitpunkte oder den Takt klopfen.", "手を交互に叩いてリズムを叩くか、手で指揮をしながら拍を取って、（「パン」または「タン」で）声に出して読み上げてみましょう。", "您可以通过交替双手敲节奏或大声朗读节奏 （说 “pam” 或 “tam”） 同时打拍子或用手指挥。", "Puedes de igual manera golpear el ritmo alternando las manos o leyéndolas en voz alta (diciendo 'pam' o 'tam') mientras golpeas el ritmo o marcando con las manos.", "Você pode batucar o ritmo alternando suas mãos ou ler em voz alta (dizendo 'pam' ou 'tam') enquanto batuca o pulso ou faz a regência com suas mãos.", "Puoi tamburellare il ritmo alternando le mani o leggere ad alta voce (dicendo 'pam' o 'tam') mentre batti il ritmo o tieni il tempo con le mani.", "");
					// This text refers to a diagram. For this same slide, GetSlideTexture returns
					// TextureTap, GetSlideTextsContainerPrefab returns TextsContainerTapPrefab,
					// and GetSlideVideoAddress returns an empty string.
					case 2:
                        return new VocabularyTerm("Learn the basics - Clap the time: to clap time correctly, you have to understand how to read the time signature of a piece. The diagram below will help you.", "Apprendre les bases -  Frapper les temps: pour frapper correctement les temps, vous devez comprendre comment lire la signature rythmique d'un morceau. Le schéma ci-dessus vous y aidera. ", "Grundlagen lernen - Zeitpunkte klopfen: Um zur richtigen Zeit zu klopfen, müssen Sie zuerst verstehen, wie die Taktart eines Stückes gelesen wird. Das untenstehende Diagramm wird Ihnen dabei helfen.", "基礎を学ぶ - リズムを叩く：リズムを叩くには、楽曲の拍子記号の読み方を理解する必要があります。下記の図をご参照下さい。 ", "学习基础知识 - 拍拍子： 正确地拍拍子， 您须了解如何读乐谱的拍号。 下图将为您提供帮助。", "Aprenda las bases - Aplaude el tiempo: para aplaudir directamente, tienes que entender el como leer el compás de una pieza. El esquema a continuación te ayudará.", "Aprenda o básico - Bata palmas no tempo: para bater palmas corretamente, você deve entender como ler a fórmula de compasso de uma peça. O diagrama abaixo irá te ajudar.", "Impara le basi - Batti le mani a \u200B\u200Btempo: per battere il tempo correttamente, devi capire come leggere il tempo in chiave di un brano. Il diagramma seguente ti aiuterà.", "");

					// This text mentions a video. GetSlideVideoAddress picks a language-dependent
					// name for this slide, and no texture or prefab is returned for it.
					case 3:
                        return new VocabularyTerm("Learn the basics - Tap the beat: the beat can be tapped in 2-, 3- or 4-time. The video below explains how to tap the beat.", "Apprendre les bases - Battre la mesure: la mesure peut être battue à 2, 3 ou 4 temps. La vidéo ci-dessus vous explique comment battre la mesure.", "Grundlagen lernen - Takt klopfen: Der Takt kann mit 2, 3 oder 4 Zählzeiten geklopft werden. Das untenstehende Video erklärt Ihnen, wie Sie den Takt klopfen.", "基礎を学ぶ - 拍を叩きます。拍は2、3、または4回叩くことになります。以下のビデオでは、拍を叩く方法をご説明しています。", "学习基础知识 - 打拍子： 节拍可以拍2次， 3次或4次。 下面的视频介绍了打拍子。", "Aprende las bases - Golpea el ritmo: el ritmo puedes ser golpeado en tiempo de 2-, 3- o 4-. El video a continuación explica cómo golpear el ritmo.", "Aprenda o básico - Batuque o pulso: o pulso pode ser batucado nos tempos 2-, 3- ou 4-. O vídeo abaixo explica como batucar o pulso.", "Impara le basi - Batti il ritmo: il ritmo può essere battuto in 2, 3 o 4 battiti. Il video qui sopra ti mostra come battere il ritmo.", "");
				}
				// Reached only when slideId matched no Rythm case, and leads to the null at the
				// end.
				break;
			// Read has six slides: welcome, the exercise slide that depends on songId, piece
			// selection, the keys diagram, the time-signature diagram and the conducting video.
			case MT_SONG_TYPE.Read:
				switch (slideId)
				{
					case 0:
                        return new VocabularyTerm("Reading music aloud - Learn to read the notes|Welcome! In this short tutorial, we're going to explain how to practise reading music aloud", "Lectures parlées - Apprendre à lire les notes|Bienvenue! Nous vous expliquons dans ce court tutoriel comment entraîner les lectures parlées", "Lautes vorlesen - Lernen Sie die Noten zu lesen|Willkommen! In dieser kurzen Anleitung erklären wir Ihnen, wie Sie die Noten laut vorlesen", "音符を声に出して読む - 音符の読み方を学ぶ |ようこそ！ この短いガイダンスでは、 音符を声に出して読む練習方法を説明します。", "大声读出来 - 学习读音符 |欢迎！ 在这个简短的教程中， 我们将解释如何练习大声读出来。", "Lectura de música en voz alta - Aprende a leer las notas|¡Bienvenido! En éste corto tutorial, te explicaremos como practicar la lectura de música en voz alta.", "Lendo a música em voz alta - Aprenda a ler as notas em voz alta|Bem-vindo! Neste pequeno tutorial, iremos explicar como praticar a leitura de partituras em voz alta.", "Lettura della musica ad alta voce - Impara a leggere le note|Ti diamo il benvenuto! In questo breve tutorial, spiegheremo come esercitarsi a leggere le note ad alta voce.", "");
						case 1:
							// songId is compared with ReadingSongWithDifferentVideoId, which is
							// declared further down; member order does not matter in C#. A match
							// returns the first term and any other id returns the second.
							// GetSlideVideoAddress makes the same choice between two video names
							// for this slide.
							if (songId==ReadingSongWithDifferentVideoId)
							{
                            return new VocabularyTerm("Start with the exercises. Read the names of the notes going from one key to another, choosing either to conduct the measure or tap out the beat.", "Commencez par les exercices. Lisez le nom des notes en passant d'une clé à l'autre, au tempo suggéré.", "Beginnen Sie mit den Übungen. Lesen Sie die Notennamen vor während Sie von einem Notenschlüssel zum anderen wechseln und entweder den Takt oder die Zeitpunkte klopfen.", "演習を始めましょう。 拍を指揮するか叩くことを選択し、 ある調から別の調に移調する音名を読んでみましょう。", "开始练习，从 一 个调到另 一 个调的读音名， 选择指挥小节或打拍子。", "Empieza con los ejercicios. Lee los nombres de las notas yendo de una clave a otra, seleccionando batir la medida o golpear el ritmo.", "Comece com os exercícios. Leia o nome das notas indo de uma tonalidade para outra, escolhendo fazer a regência do compasso ou batucar o pulso.", "Inizia con gli esercizi. Leggi il nome delle note passando da una chiave all'altra scegliendo di battere la misura o tenere il tempo.", "");
							}
                            return new VocabularyTerm("Start with the exercises. Read the names of the notes going from one key to another, choosing either to conduct the measure or tap out the beat.", "Commencez par les exercices. Lisez le nom des notes en passant d'une clé à l'autre en choisissant de battre la mesure ou de frapper les temps.", "Beginnen Sie mit den Übungen. Lesen Sie die Notennamen vor während Sie von einem Notenschlüssel zum anderen wechseln und entweder den Takt oder die Zeitpunkte klopfen.", "演習を始めましょう。 拍を指揮するか叩くことを選択し、 ある調から別の調に移調する音名を読んでみましょう。", "开始练习， 从一个调到另一个调的读音名， 选择指挥小节或打拍子。", "Empieza con los ejercicios. Lee los nombres de las notas yendo de una clave a otra, seleccionando batir la medida o golpear el ritmo.", "Comece com os exercícios. Leia o nome das notas indo de uma tonalidade para outra, escolhendo fazer a regência do compasso ou batucar o pulso.", "Inizia con gli esercizi. Leggi il nome delle note passando da una chiave all'altra scegliendo di battere la misura o tenere il tempo.", "");

					case 2:
                        return new VocabularyTerm("Then select a piece. Read the names of the notes aloud, tapping the beat or conducting the measure. Only work on the passages highlighted in orange.", "Sélectionnez ensuite un morceau. Lisez le nom des notes à haute voix en frappant les temps ou en battant la mesure. Exercez uniquement les passages surlignés en orange.", "Wählen Sie anschliessend ein Stück aus. Lesen Sie die Notennamen laut vor während Sie den Takt oder die Zeitpunkte klopfen. Üben Sie nur die orange markierten Abschnitte.", "次に、楽曲を選択します。 音名を声に出して読み、拍を叩くまたは指揮をしましょう。 オレンジ色で表示されているパッセージを練習してみましょう。 ", "然后选择一首乐曲。 大声地读音名， 打拍子或指挥小节。 仅适用于以橙色标记的段落。", "Entonces selecciona una pieza. Lee los nombres de las notas en voz alta, golpeando el ritmo o batiendo la medida. Solo trabaja en los pasajes subrayados en naranja.", "Depois, selecione uma peça. Leia o nome das notas em voz alta, batucando o pulso ou regendo o compasso. Pratique apenas as passagens destacadas em laranja.", "Quindi seleziona un pezzo. Leggi i nomi delle note ad alta voce, tenendo il tempo o battendo la misura. Basta lavorare sui passaggi sottolineati in arancione.", "");

						// This slide and the next are Read's two diagram slides. They pair with
						// the Clap texture and prefab and then with the Tap texture and prefab.
						case 3:
                        return new VocabularyTerm("Learn the basics - Read the notes: you will find below the 4 keys most widely used with the names of the notes. You can refer to this during the exercise.", "Apprendre les bases - Lire les notes: vous trouverez ci-dessus les 4 clés les plus utilisées avec le nom des notes. Vous pourrez vous y référer pendant l'exercice.", "Grundlagen lernen - Lesen Sie die Notennamen: Unten finden Sie die 4 am häufigsten benutzen Notenschlüssel mit den Notennamen. Sie können sich während der Übung darauf beziehen.", "基礎を学ぶ - 音名を読む： 音名で最も広く使用されている4つの調を以下に示します。 演習中にご参照頂けます。", "学习基础 - 读音名： 您将在下面找到最常用的4个调的音名。 您可以在练习中参考这个。", "Aprende las bases - Lee las notas: encontrarás a continuación las 4 claves mas utilizadas conlso nombres de las notas. Puedes referirte a ésto durante el ejercicio.", "Aprenda o básico - Leia as notas: você encontra abaixo as 4 tonalidades mais utilizadas com o nome das notas. Você pode consultar esse material durante o exercício.", "Impara le basi - Leggi le note: di seguito troverai le 4 chiavi più utilizzate con i nomi delle note. Puoi fare riferimento a questo materiale durante l'esercizio.", "");

					case 4:
                        return new VocabularyTerm("Learn the basics - Tap out the time: to tap outthe time correctly, you have to understand how to read the time signature of a piece. The diagram below will help you.", "Apprendre les bases -  Frapper les temps: pour frapper correctement les temps, vous devez comprendre comment lire la signature ryhtmique d'un morceau. Le schéma ci-dessus vous y aidera.", "Grundlagen lernen - Zeitpunkte klopfen: Um zur richtigen Zeit zu klopfen, müssen Sie zuerst verstehen, wie die Taktart eines Stückes gelesen wird. Das untenstehende Diagramm wird Ihnen dabei helfen.", "基礎を学ぶ - リズムを叩く： リズムを叩くには、楽曲の拍子記号の読み方を理解する必要があります。 下記の図をご参照下さい。 ", "学习基础 - 打拍子： 正确地打拍子， 您须了解如何阅读作品的拍号。 下图将为您提供帮助。", "Aprende las bases - Golpea el tiempo: para golpear el tiempo correctamente, tienes que entender como leer el compás de una pieza. El esquema a continuación te ayudará.", "Aprenda o básico - Batuque o pulso: para batucar o pulso corretamente, você deve entender como ler a fórmula de compasso de uma peça. O diagrama abaixo irá te ajudar.", "Impara le basi - Tieni il \u200B\u200Btempo: per tenere correttamente il tempo, devi capire come leggere il tempo in chiave di un pezzo. Lo schema seguente ti aiuterà.", "");

						// This is the last Read slide, the conducting video. slideId 6 and above
						// fall through to the break and give null.
						case 5:
                        return new VocabularyTerm("Learn the basics - Conduct the measure: the measure can be conducted in 2-, 3- or 4-time. The video below explains how to conduct the beat.", "Apprendre les bases - Battre la mesure: la mesure peut être battue à 2, 3 ou 4 temps. La vidéo ci-dessus vous explique comment battre la mesure.", "Grundlagen lernen - Takt klopfen: Der Takt kann mit 2, 3 oder 4 Zählzeiten geklopft werden. Das untenstehende Video erklärt Ihnen, wie Sie den Takt klopfen.", "基礎を学ぶ - 拍を指揮する： 2、 3、 または4拍の指揮となります。 以下のビデオは、 拍の取り方を説明するものです。", "学习基础 - 指挥小节： 小节可以用2拍， 3拍或4拍指挥。 下面的视频介绍了如何进行节拍。", "Aprende las bases - Bate el tiempo: la medida puedes ser batida en tiempo de 2-,3-,4-.  El video a continuación explica como batir el ritmo.", "Aprenda o básico - Regência do compasso: o compasso pode ser regido nos tempos 2-, 3- ou 4-. O vídeo abaixo explica como batucar o pulso", "Impara le basi - Batti le misure: le misure possono essere battute in tempo di 2, 3 o 4. Il video qui sopra ti mostra come battere il tempo.", "");
				}
				break;
			case MT_SONG_TYPE.Sing:
				switch (slideId)
				{
					// Sing has one slide fewer than Read, so each basics slide sits one index
					// lower: keys at 2, time signature at 3 and the conducting video at 4.
					case 0:
                        return new VocabularyTerm("Singing notes aloud|Welcome! In this short tutorial, we're going to explain how to practise singing notes aloud.", "Lectures chantées|Bienvenue! Nous vous expliquons dans ce court tutoriel comment entraîner les lectures chantées ", "Noten singen|Willkommen! In dieser kurzen Anleitung erklären wir Ihnen, wie Sie die Noten singen.", "音符を声に出して歌う |ようこそ！この短いガイダンスでは、声を出して歌う練習をする方法をご説明します。 ", "大声唱出音符|欢迎！在这个简短的教程中， 我们将解释如何大声练习唱音符", "Cantar notas en voz alta|¡Bienvenido! En éste corto tutorial, vamos a explicar como practicar cantando las notas en voz alta.", "Cantando as notas em voz alta|Bem-vindo! Neste pequeno tutorial, iremos explicar como praticar cantar as notas em voz alta.", "Cantare le note ad alta voce|Ti diamo il benvenuto! In questo breve tutorial, spiegheremo come esercitarsi a cantare le note ad alta voce.", "");
						case 1:
                        return new VocabularyTerm("Sing the notes (preferably using the names of the notes) choosing to conduct the measure or tap out the beat. The passages you should work on are highlighted in blue.", "Chantez les notes (avec le nom des notes de préférence) en choisissant de battre la mesure ou de frapper les temps. Les passages à travailler sont surlignés en bleu.", "Noten singen (möglichst mit den Notennamen) während Sie entweder den Takt oder die Zeitpunkte klopfen. Die Abschnitte zum Üben sind blau markiert.", "拍を指揮、 または拍を叩くことを選択して、 （できれば音名で） 音符を歌いましょう。 焦点を当てるべきパッセージは青色で表示されています。", "唱音符 （最好使用音符的名称） 选择测量小节或打拍子。 您应该练习蓝色标记的段落。", "Canta las notas (preferiblemente utilizando los nombres de las mismas) seleccionando entre batir las medidas o golpear el ritmo. Los pasajes con los que debes trabajar están subrayados en azul.", "Cante as notas (preferencialmente usando o nome das notas) escolhendo fazer a regência do compasso ou batucar o pulso. As passagens que você deve trabalhar estão destacadas em azul.", "Canta le note (preferibilmente usando i nomi delle note) scegliendo se preferisci battere le mani o tenere il ritmo. I passaggi su cui devi lavorare sono evidenziati in blu.", "");

						case 2:
                        return new VocabularyTerm("Learn the basics - Read the names of the notes: you will find below the 4 keys most widely used with the names of the notes. You can refer to this during the exercise.", "Apprendre les bases - Lire le nom des notes: vous trouverez ci-dessus les 4 clés les plus utilisées avec le nom des notes. Vous pourrez vous y référer pendant l'exercice.", "Grundlagen lernen - Lesen Sie die Notennamen: Unten finden Sie die 4 am häufigsten benutzen Notenschlüssel. Sie können sich während der Übung darauf beziehen.", "基礎を学ぶ - 音名を読む： 音名で、 最も幅広く使用されている4つの調を以下に示します。 演習中に参照頂けます。", "学习基础 - 读音名： 您将在下面找到最常用的4个调的音名。 您可以在练习中参考这个。", "Aprende las bases - Lee los nombres de las notas: encontrarás a continuación las 4 claves más utilizadas con el nombre de las notas. Te puedes referir a esto durante el ejercicio.", "Aprenda o básico - Leia o nome das notas: você encontra abaixo as 4 tonalidades mais utilizadas com o nome das notas. Você pode consultar esse material durante o exercício.", "Impara le basi - Leggi i nomi delle note: troverai di seguito le 4 chiavi più utilizzate con i nomi delle note. Puoi fare riferimento a questo materiale durante l'esercizio.", "");

						case 3:
                        return new VocabularyTerm("Learn the basics - Tap out the time: to tap outthe time correctly, you have to understand how to read the time signature of a piece. The diagram below will help you.", "Apprendre les bases -  Frapper les temps: pour frapper correctement les temps, vous devez comprendre comment lire la signature rythmique d'un morceau. Le schéma ci-dessus vous y aidera.", "Grundlagen lernen - Zeitpunkte klopfen: Um zur richtigen Zeit zu klopfen, müssen Sie zuerst verstehen, wie die Taktart eines Stückes gelesen wird. Das untenstehende Diagramm wird Ihnen dabei helfen.", "基礎を学ぶ-リズムを叩く： リズムを叩くには、 楽曲の拍子記号の読み方を理解する必要があります。 下記の図をご参照下さい。", "学习基础 - 打拍子： 正确地打拍子，您须了解如何阅读作品的拍号。 下图将为您提供帮助。", "Aprende las bases - Golpea el tiempo: para golpear el tiempo correctamente, tienes que entender como leer el compás de una pieza. El esquema a continuación podrá ayudarte.", "Aprenda o básico - Batuque o pulso: para batucar o pulso corretamente, você deve entender como ler a fórmula de compasso de uma peça. O diagrama abaixo irá te ajudar.", "Impara le basi - Tieni il tempo: per tenere correttamente il tempo, devi capire come leggere il tempo in chiave di una canzone. Il diagramma seguente ti aiuterà in questo.", "");

						case 4:
                        return new VocabularyTerm("Learn the basics - Conduct the measure: the measure can be conducted in 2-, 3- or 4-time. The video below explains how to beat the time.", "Apprendre les bases - Battre la mesure: la mesure peut être battue à 2, 3 ou 4 temps. La vidéo ci-dessus vous explique comment battre la mesure.", "Grundlagen lernen - Takt klopfen: Der Takt kann mit 2, 3 oder 4 Zählzeiten geklopft werden. Das untenstehende Video erklärt Ihnen, wie Sie den Takt klopfen.", "基礎を学ぶ - 拍を指揮する： 2、 3、 または4拍の指揮となります。 以下のビデオは、 拍の取り方を説明するものです。", "学习基础 - 指挥小节： 小节可以用2拍， 3拍或4拍指挥。 下面的视频介绍了如何进行节拍。", "Aprende las bases - Bate las medidas: las medidas pueden ser conducidas en 2-,3- o 4-. El video a continuación explica como golpear el ritmo del tiempo.", "Aprenda o básico - Regência do compasso: o compasso pode ser regido nos tempos 2-, 3- ou 4-. O vídeo abaixo explica como batucar o pulso", "Impara le basi - Batti le misure: le misure possono essere battute in tempo di 2, 3 o 4. Il video qui sopra ti mostra come battere il tempo.", "");
				}
				break;
			case MT_SONG_TYPE.Poly:
				switch (slideId)
				{
					// Poly has three slides. Slides 1 and 2 each have a video (AllVideoNames
					// indices 2 and 3) and no texture or prefab.
					case 0:
                        return new VocabularyTerm("Polyrhythms|Welcome! In this short tutorial, we're going to explain how to practise polyrhythms.", "Polyrythmies|Bienvenue! Nous vous expliquons dans ce court tutoriel comment entraîner les polyrythmies", "Polyrhythmik|Willkommen! In dieser kurzen Anleitung erklären wir Ihnen, wie Sie Polyrhythmen üben.", "ポリリズム|ようこそ！ この短いガイダンスでは、 ポリリズムを練習する方法を説明します。 ", "复节奏|欢迎！ 在这个简短的教程中， 我们将解释如何练习复节奏。", "Poliritmos|¡Bienvenido! En éste corto tutorial, vamos a explicar como practicar poliritmos.", "Polirritmos|Bem-vindo! Neste pequeno tutorial, iremos explicar como praticar polirritmos.", "Poliritmi|Ti diamo il benvenuto! In questo breve tutorial, spiegheremo come esercitarsi con i poliritmi.", "");
					case 1:
                        return new VocabularyTerm("A polyrhythm means multiple rhythms played at the same time. Tap out the rhythms with both hands, the higher note with the right hand and the lower note with the left hand (using both hands simultaneously).", "Une polyrythmie c’est plusieurs rythmes joués en même temps. Frappez les rythmes avec les deux mains. La note aiguë avec la main droite et la note grave avec la main gauche (les deux mains simultanément).", "Polyrhythmik bedeutet mehrere gleichzeitig gespielte Rhythmen. Klopfen Sie die Rhythmen mit beiden Händen gleichzeitig, die hohen Noten mit der rechten Hand und die tiefen Noten mit der linken.", "ポリリズムとは、 同時に演奏される複数のリズムを意味します。 リズムを両手で叩き、 高いパートを右手で、 低いパートを左手で叩いてみましょう （両手を同時に使用します）。", "复节奏意味着同时演奏多个节奏。 用双手敲击节奏， 用右手敲击高音， 用左手敲击低音 （用双手同时敲击）。", "Un poliritmo significa múltiples ritmos tocados al mismo tiempo. Golpea los ritmos con ambas manos, la nota más alta con la mano derecha y la nota más baja con la mano izquierda (utilizando ambas manos simultáneamente).", "Um polirritmo significa vários ritmos tocados ao mesmo tempo. Batuque o ritmo com ambas as mãos, a nota mais aguda com a mão direita e a nota mais grave com a mão esquerda (utilizando ambas as mãos ao mesmo tempo).", "Un poliritmo significa più ritmi suonati contemporaneamente. Batti il ritmo con entrambe le mani, la nota più alta con la mano destra e la nota più bassa con la mano sinistra (usando entrambe le mani contemporaneamente).", "");

					case 2:
                        return new VocabularyTerm("With rhythms for several voices, each person taps out a rhythm. You can also tap out a rhythm alone by selecting the audio track of the other voices in the app.", "Pour les rythmes à plusieurs voix, chaque personne frappe un rythme. Vous pouvez aussi frapper un rythme seul en sélectionnant dans l'application les audios des autres voix.", "Für Rhythmen mit mehreren Stimmen klopft jede Person einen Rhythmus. Sie können auch einen Rhythmus alleine klopfen, wenn Sie in der App die Audiospur der anderen Stimmen auswählen.", "複数の声部のリズムでは、各々がリズムを\u200B\u200Bタップします。アプリで、他の声部の音源を選択し、単独のリズムを叩くこともできます。", "随着几个声部的节奏，每个人敲出一个节奏。 您还可以单独敲击节奏并播放app中其他声部的音轨。", "Con ritmos para varias voces, cada persona golpea un ritmo. De igual manera puedes golpear un ritmo solamente seleccionando la pista de audio de las otras voces en la app.", "Com ritmos para diversas vozes, cada pessoa batuca um ritmo. Você pode também batucar um ritmo sozinho selecionando a trilha de áudio das outras vozes no aplicativo.", "Con ritmi per più voci, ogni persona batte un ritmo. Puoi anche battere un ritmo da solo selezionando la traccia audio delle altre voci nell'app.", "");
				}
				break;
		}
		// Reached for an unlisted type or an out-of-range slideId, so callers must be ready for a
		// null term.
		return null;
	}

	/// <summary>
	/// This song id gives Read slide 1 its alternative text and video. It is private and has no
	/// SerializeField, so Unity does not serialize it. Its value always comes from this initializer
	/// and cannot be changed in the Inspector.
	/// </summary>
	private int ReadingSongWithDifferentVideoId=81756;

	/// <summary>
	/// Returns the name of the tutorial video for a slide; its own fallback is an empty string
	/// rather than null. Names are taken by index from
	/// MTTutorialVideoDownloaderBehaviour.AllVideoNames, and indices 0 to 8 are in use, so that
	/// collection must hold at least nine entries or the indexed slides throw. For example, Read
	/// with slideId 1 and songId 81756 gives index 5, and any other songId gives index 6.
	/// </summary>
	public string GetSlideVideoAddress(MT_SONG_TYPE type, int slideId, int songId)
	{
		switch (type)
		{
			case MT_SONG_TYPE.Rythm:
				switch (slideId)
				{
					case 0:
						// An empty string marks a slide without a video. The same value is
						// returned for unknown slides at the end, so a caller cannot tell the two
						// apart.
						return "";
					// Rythm slide 1, the how-to-practise slide, uses index 7.
					case 1:
						return MTTutorialVideoDownloaderBehaviour.AllVideoNames[7];
					case 2:
						return "";
					case 3:
						// The conducting video has two language variants: index 1 when the current
						// language code is Fr, and index 0 for every other language. The same test
						// appears for Read slide 5 and Sing slide 4, so these three slides always
						// show the same video.
						if (VOCABULARY.GetCurrentLangCode()==LANGUAGE_CODE.Fr)
							return MTTutorialVideoDownloaderBehaviour.AllVideoNames[1];
						else
							return MTTutorialVideoDownloaderBehaviour.AllVideoNames[0];
				}
				break;
			case MT_SONG_TYPE.Read:
				switch (slideId)
				{
					case 0:
						return "";
					case 1:
						// Only Read slide 1 depends on songId, and this choice mirrors the text
						// choice in GetSlideText.
						if (songId==ReadingSongWithDifferentVideoId)
							return MTTutorialVideoDownloaderBehaviour.AllVideoNames[5];
						else
							return MTTutorialVideoDownloaderBehaviour.AllVideoNames[6];
					case 2:
						// The piece-selection slide uses video index 4.
						return MTTutorialVideoDownloaderBehaviour.AllVideoNames[4];
					case 3:
						return "";
					case 4:
						return "";
					case 5:
						if (VOCABULARY.GetCurrentLangCode()==LANGUAGE_CODE.Fr)
							return MTTutorialVideoDownloaderBehaviour.AllVideoNames[1];
						else
							return MTTutorialVideoDownloaderBehaviour.AllVideoNames[0];
				}
				break;
			case MT_SONG_TYPE.Sing:
				switch (slideId)
				{
					case 0:
						return "";
					case 1:
						// Sing's exercise slide uses index 8, the highest index used in this
						// method.
						return MTTutorialVideoDownloaderBehaviour.AllVideoNames[8];
					case 2:
						return "";
					case 3:
						return "";
					case 4:
						if (VOCABULARY.GetCurrentLangCode()==LANGUAGE_CODE.Fr)
							return MTTutorialVideoDownloaderBehaviour.AllVideoNames[1];
						else
							return MTTutorialVideoDownloaderBehaviour.AllVideoNames[0];
				}
				break;
			case MT_SONG_TYPE.Poly:
				switch (slideId)
				{
					case 0:
						return "";
					case 1:
						return MTTutorialVideoDownloaderBehaviour.AllVideoNames[2];
					case 2:
						return MTTutorialVideoDownloaderBehaviour.AllVideoNames[3];
				}
				break;
		}
		// Reached for an unlisted type or a slideId past the type's last case.
		return "";
	}

	/// <summary>
	/// Returns the prefab with extra texts for a slide, or null when the slide has none. Only the
	/// diagram slides get one: TextsContainerTapPrefab for Rythm 2, Read 4 and Sing 3, and
	/// TextsContainerClapPrefab for Read 3 and Sing 2. Every other listed case returns null
	/// explicitly, and unlisted slides reach the same null at the end.
	/// </summary>
	public RectTransform GetSlideTextsContainerPrefab(MT_SONG_TYPE type, int slideId, int songId)
	{
		switch (type)
		{
			case MT_SONG_TYPE.Rythm:
				switch (slideId)
				{
					case 0:
						return null;
					case 1:
						return null;
					case 2:
						return TextsContainerTapPrefab;
					case 3:
						return null;
				}
				break;
			case MT_SONG_TYPE.Read:
				switch (slideId)
				{
					case 0:
						return null;
					case 1:
						if (songId==ReadingSongWithDifferentVideoId)
							return null;
						else
							return null;
					case 2:
						return null;
					case 3:
						return TextsContainerClapPrefab;
					case 4:
						return TextsContainerTapPrefab;
					case 5:
						return null;
				}
				break;
			case MT_SONG_TYPE.Sing:
				switch (slideId)
				{
					case 0:
						return null;
					case 1:
						return null;
					case 2:
						return TextsContainerClapPrefab;
					case 3:
						return TextsContainerTapPrefab;
					case 4:
						return null;
				}
				break;
			case MT_SONG_TYPE.Poly:
				switch (slideId)
				{
					case 0:
						return null;
					case 1:
						return null;
					case 2:
						return null;
				}
				break;
		}
		// This is the same null result as the explicit 'no container' cases, reached for an
		// unlisted type or slideId.
		return null;
	}

	/// <summary>
	/// Returns the slide image, or null. Slide 0 of each type gets that type's own texture. The
	/// diagram slides get TextureClap or TextureTap, on exactly the slides where the prefab getter
	/// returns the matching container. For example, Sing with slideId 3 gives TextureTap here and
	/// TextsContainerTapPrefab from GetSlideTextsContainerPrefab, while Sing with slideId 5 falls
	/// past the inner switch and gives null.
	/// </summary>
	public Texture2D GetSlideTexture(MT_SONG_TYPE  type, int slideId, int songId)
	{
		switch (type)
		{
			case MT_SONG_TYPE.Rythm:
				switch (slideId)
				{
					case 0:
						return TextureRythm;
					case 1:
						return null;
					case 2:
						return TextureTap;
					case 3:
						return null;
				}
				break;
			case MT_SONG_TYPE.Read:
				switch (slideId)
				{
					case 0:
						return TextureRead;
					case 1:
						if (songId==ReadingSongWithDifferentVideoId)
							return null;
						else
							return null;
					case 2:
						return null;
					case 3:
						// Read slide 3 is the keys diagram, so it pairs TextureClap with
						// TextsContainerClapPrefab.
						return TextureClap;
					case 4:
						return TextureTap;
					case 5:
						return null;
				}
				break;
			case MT_SONG_TYPE.Sing:
				switch (slideId)
				{
					case 0:
						return TextureSing;
					case 1:
						return null;
					case 2:
						return TextureClap;
					case 3:
						return TextureTap;
					case 4:
						return null;
				}
				break;
			case MT_SONG_TYPE.Poly:
				switch (slideId)
				{
					case 0:
						return TexturePoly;
					case 1:
						return null;
					case 2:
						return null;
					
				}
				break;
		}
		// Fallback for an unlisted type or a slideId past the type's last case.
		return null;
	}
}
