/*
 * Draws the Fall mini-game screen and the feedback form for the HUD with immediate-mode GUI,
 * redrawn on every GUI event. DrawFall compares the game's counters (merges, slips, blocks in the
 * piles, current step and column) with values cached from the previous call to spot changes. It
 * uses those changes to start sounds, timestamps and effects, then lays out the sign, reason line,
 * timer bar, tower, falling block, merge burst and bear, and draws each block through FallBlock.
 * DrawFeedbackForm builds its styles once through EnsureFeedbackStyles, then lays out kind chips,
 * a text box trimmed by Tail, a screenshot preview, a keyboard and Send/Cancel. Each of these is
 * handed to Tap with an action that calls into FeedbackForm, and the highlight follows form.Row
 * and form.Column.
 */
using DralaRia.Content;
using DralaRia.Feedback;
using System;
using System.Globalization;
using DralaRia.Core;
using DralaRia.MiniGames;
using DralaRia.MiniGames.Fall;
using DralaRia.Missions;
using DralaRia.Learning;
using DralaRia.Progression;
using DralaRia.Game.Player;
using DralaRia.Game.Controls;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Fall: under the question sits a five-column tower of numbered blocks. The
        /// player steers the falling block over a column and drops it; a block that
        /// lands on a matching one merges, and a slip shakes the tower.
        /// </summary>
        private void DrawFall(Rect body, FallGame game, ActivityController activity)
        {
            // Because || short-circuits, MiniBackdrop is only called once both the red block and
            // the frame textures exist; a missing texture or a false result from MiniBackdrop
            // hands the whole screen to DrawFallPlain.
            if (MiniArt.Get(FallArt,"block_red")==null||MiniArt.Get(FallArt,"tower_frame")==null||!MiniBackdrop(body,FallArt,"background")) { DrawFallPlain(body, game, activity); return; }
            DrawStatus(new Rect(body.x,body.y,body.width,56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // Returning here also skips the change tracking below, so the cached counters keep
            // their values from the last frame that was drawn in play.
            if (game.Current == FallGame.Step.Waiting || game.Current == FallGame.Step.Done) return;
            // Built once from the result title style; FallBlock relies on it being non-null when
            // it copies it.
            _cellText ??= new GUIStyle(_resultTitle) { fontSize = 34 };

            float now = Time.unscaledTime;
            bool asking = game.Current == FallGame.Step.Falling, reading = game.Current == FallGame.Step.Right;
            bool dead = game.Current == FallGame.Step.Wrong;
            // A negative cache means nothing has been seen yet, and a counter that went backwards
            // means a new round, so the cache is reset instead of treating the drop as an event;
            // for example, cached Made 3 with game.Made 0 resets to 0 without a pop.
            if (_fallMade<0 || game.Made<_fallMade) _fallMade=game.Made;
            if (_fallSlips<0 || game.Slips<_fallSlips) _fallSlips=game.Slips;
            // A merge is detected by Made rising; the ding pitch climbs 0.06 per merge, so the
            // third merge plays at 1.18. _fallColumn still holds the column the block was over
            // when last asked, because it is only refreshed after this check.
            if (game.Made>_fallMade) { _fallMadeAt=now; _fallMadeColumn=_fallColumn; ArtSound.Play("fx.pop",0.9f,1f,0.06f); ArtSound.Play("fx.ding",0.6f,1f+0.06f*game.Made,0.06f); }
            if (game.Slips>_fallSlips) { _fallSlipAt=now; ArtSound.Play("fx.thud",0.8f,0.8f,0.06f); }
            // Counts every block in the five piles, so a rise means a block landed even when no
            // merge happened.
            int placed=0; for (int column=0; column<5; column++) placed+=game.Piles[column].Count;
            // The >=0 test skips the first frame, which only fills the cache.
            if (_fallBlocks>=0 && placed>_fallBlocks) { _fallLandAt=now; _fallLandColumn=_fallColumn; ArtSound.Play("fx.thunk",0.7f,UnityEngine.Random.Range(0.95f,1.1f),0.06f); }
            _fallBlocks=placed;
            // The step timestamp feeds the Once check for confetti further down; entering Falling
            // clears the particles left from the previous drop.
            if (game.Current!=_fallStep) { _fallStep=game.Current; _fallStepAt=now; if (game.Current==FallGame.Step.Right) ArtSound.Play("fx.collect",0.9f,1f,0.06f); if (game.Current==FallGame.Step.Falling) ClearBits(); }
            // Ticks on each column change while steering, but not for the first column seen, when
            // the cache is still negative.
            if (asking && game.Column!=_fallColumnSeen) { if (_fallColumnSeen>=0) ArtSound.Play("fx.tock",0.25f,1.2f,0.05f); _fallColumnSeen=game.Column; }
            // Stored only after all comparisons, so the next frame compares against this frame's
            // values.
            _fallMade=game.Made; _fallSlips=game.Slips;
            if (asking) _fallColumn=game.Column;

            float y=body.y+74f;
            string ask=_text.Format("fall.ask",game.Total,game.Made,4);
            float askWidth=Mathf.Min(1000f,body.width-60f);
            // The sign is taller in the upright layout so the question can wrap.
            Rect signAt=new Rect(body.center.x-askWidth/2f,y,askWidth,_upright?120f:72f); WoodSign(signAt,ask,34);
            y=signAt.yMax+10f;
            // While asking and not yet moving, the go prompt shows; otherwise, if a block last
            // landed on one, the sum is shown (for example "3 + 4 = 7") followed by the slips
            // text.
            string reason=!game.Moving && asking ? _text.Get("fall.go") : (game.LastBelow>0 ? game.LastBelow+" + "+game.LastFallen+" = "+(game.LastBelow+game.LastFallen)+"     " : string.Empty)+_text.Format("fall.slips",game.Slips,3);
            // Tints the line when the last landing on a block did not merge and the block is
            // moving.
            bool green=game.LastBelow>0 && !game.LastMade && game.Moving;
            OutlinedLabel(new Rect(body.x+30f,y,body.width-60f,34f), reason, 24, green ? new Color(1f,0.75f,0.72f) : Color.white);
            y+=40f;
            if (game.TimeLimit>0)
            {
                // Fraction of time left. The bar keeps at least 12 px while any time remains and
                // switches to the Wrong colour below 0.3; for example, 6 of 20 seconds gives
                // exactly 0.3 and is still Sun.
                float left=(float)(game.TimeLeft/game.TimeLimit);
                Rect track=new Rect(signAt.x+60f,y,signAt.width-120f,12f);
                Panel(new Rect(track.x-3f,track.y-3f,track.width+6f,track.height+6f),new Color(0.15f,0.1f,0.25f,0.6f),false);
                if (left>0f) Panel(new Rect(track.x,track.y,Mathf.Max(12f,track.width*left),track.height), left<0.3f?Wrong:Sun,false);
                y+=20f;
            }

            const float NameHeight=34f;
            Rect play=new Rect(body.x+16f,y+NameHeight,body.width-32f,Mathf.Max(200f,body.yMax-y-NameHeight-6f));
            Texture2D frame=MiniArt.Get(FallArt,"tower_frame");
            // The cell is sized so 7.7 cells fit the height and five columns of 1.5 cells (plus
            // frame room) fit the width. For a 1000×770 play area, 100 and 107.5 give cell 100,
            // column width 150, and scale 1.43 clamped to 1.1.
            float cell=Mathf.Min(play.height/7.7f,play.width/6.2f/1.5f), scale=Mathf.Clamp(cell/70f,0.45f,1.1f), size=cell*1.5f;
            Rect tower=new Rect(play.center.x-size*5/2f,play.y+56*scale,size*5,cell*6);
            // Frame margins scale with the same factor as the slice borders used when the frame is
            // drawn.
            Rect framed=new Rect(tower.x-38*scale,tower.y-56*scale,tower.width+75*scale,tower.height+110*scale);
            // Shake only happens in the Wrong step: a 40 rad/s sine of 6 px that fades linearly to
            // nothing over 0.6 s after the last slip, then stays at zero.
            float shake=dead?Mathf.Sin(now*40f)*6f*Mathf.Clamp01(1f-(now-_fallSlipAt)/0.6f):0f;
            framed.x+=shake; tower.x+=shake;
            // The cage goes down first so the tower draws on top of it; a soft slab
            // behind the rows keeps them reading as a standing wall.
            Panel(new Rect(tower.x,tower.y,tower.width,tower.height),new Color(0.1f,0.08f,0.2f,0.45f),false);
            // While asking, the steered column gets a warm highlight; otherwise odd columns get a
            // faint stripe.
            for (int column=0; column<5; column++)
            {
                Rect cage=new Rect(tower.x+column*size,tower.y,size,tower.height);
                if (asking && column==game.Column) Bar(new Rect(cage.x+2,cage.y,cage.width-4,cage.height),new Color(1f,0.95f,0.6f,0.18f));
                else if (column%2==1) Bar(new Rect(cage.x+2,cage.y,cage.width-4,cage.height),new Color(1f,1f,1f,0.05f));
            }
            // Nine-slice draw with 38/56/37/54 borders, so the cage stretches without distorting
            // its corners.
            ArtSliceSource(framed,frame,new Rect(0,0,frame.width,frame.height),38f,56f,37f,54f,scale);
            // Block digits are 46% of the cell height, held between 16 and 46 points.
            int glyphSize=Mathf.Clamp(Mathf.RoundToInt(cell*0.46f),16,46);
            for (int column=0; column<5; column++)
            {
                Rect cage=new Rect(tower.x+column*size,tower.y,size,tower.height);
                var pile=game.Piles[column];
                // A block that landed on this column glides down from the cell it
                // dropped through, then settles, so a drop reads.
                float slide=column==_fallLandColumn ? MergeSlideTime*Wobble(now-_fallLandAt,3,7) : 0f;
                // Row 0 sits at the bottom. Only six rows fit the tower height, so blocks above
                // the sixth are not drawn.
                for (int row=0; row<pile.Count && row<6; row++)
                {
                    Rect block=new Rect(cage.x+3,tower.yMax-(row+1)*cell+2,size-6,cell-4);
                    // The landing squash keeps the block centred: at slide 0.5 the width grows by
                    // 30%, x moves left by 15% of the width, and the height drops to 75%.
                    if (slide!=0f) { float fromAbove=slide*cell*(row+1)*0.5f; block=new Rect(block.x-block.width*slide*0.3f,block.y+fromAbove,block.width*(1+slide*0.6f),block.height*(1-slide*0.5f)); }
                    FallBlock(block,pile[row],false,glyphSize);
                }
                // Dust bursts once per landing timestamp, and only within 0.2 s of it, at the top
                // of the pile.
                if (column==_fallLandColumn && Once("fall.land",_fallLandAt) && now-_fallLandAt<0.2f) Burst(Bits.Dust,new Vector2(cage.center.x,tower.yMax-pile.Count*cell),6,cell*0.3f,new Color(0.95f,0.9f,0.8f),0.8f);
                // The tap area reaches NameHeight above the column; Option carries the column
                // number counted from 1.
                if (asking) Tap(new Rect(cage.x,cage.y-NameHeight,cage.width,cage.height+NameHeight),new TapAction{Option=column+1});
            }
            // A Block value above zero means there is a falling block to draw.
            if (asking && game.Block>0)
            {
                // The falling block eases toward the cell the game has put it in.
                Rect falling=new Rect(tower.x+game.Column*size+3,tower.y+game.Row*cell+2,size-6,cell-4);
                Vector2 target=falling.position;
                // NaN marks an unset position. A jump of more than 2.5 cells, such as a new block
                // appearing at the top, snaps instead of gliding. Easing happens only on Repaint,
                // so layout and input events in the same frame don't advance it again.
                if (float.IsNaN(_fallDrawn.x) || (target-_fallDrawn).magnitude>cell*2.5f) _fallDrawn=target;
                else if (Event.current.type==EventType.Repaint) _fallDrawn=Vector2.Lerp(_fallDrawn,target,Mathf.Clamp01(Time.unscaledDeltaTime*18f));
                falling.position=_fallDrawn; FallBlock(falling,game.Block,true,glyphSize);
                Texture2D arrow=MiniArt.Get(FallArt,"drop_arrow");
                float arrowSize=Mathf.Min(NameHeight+56f*scale*0.6f,cell*0.8f); float bob=Mathf.Sin(now*6)*4;
                // The arrow sits above the frame over the falling block and bobs ±4 px.
                ArtSprite(new Rect(falling.center.x-arrowSize*0.53f,framed.y-arrowSize*0.75f+bob,arrowSize*1.06f,arrowSize),arrow,Color.white);
            }
            float sinceMerge=now-_fallMadeAt;
            if (sinceMerge<0.7f)
            {
                Texture2D burst=MiniArt.Get(FallArt,"merge_burst");
                // The column is clamped only to index the pile; the burst sits half a cell above
                // that pile's top, where the merged block is.
                var pile=game.Piles[Mathf.Clamp(_fallMadeColumn,0,4)];
                Vector2 at=new Vector2(tower.x+(_fallMadeColumn+0.5f)*size,tower.yMax-(pile.Count+0.5f)*cell);
                // The radius grows from 1.2 to 2 column widths as the merge ages. Alpha falls as 1
                // minus progress squared, so at 0.35 s progress is 0.5 and alpha 0.75.
                float progress=sinceMerge/0.7f; float radius=size*(1.2f+0.8f*Ease(progress));
                ArtSprite(new Rect(at.x-radius/2f,at.y-radius*0.25f,radius,radius*0.5f),burst,new Color(1f,1f,1f,1-progress*progress));
                StarBurst(at,size*0.8f,sinceMerge,0.7f,Sun);
                if (Once("fall.made",_fallMadeAt)) Burst(Bits.Sparkles,at,8,Mathf.Max(10f,cell*0.25f),Sun,cell/70f);
            }
            // Confetti fires once per entry into the Right step, keyed by its timestamp.
            if (reading && Once("fall.right",_fallStepAt)) Burst(Bits.Confetti,new Vector2(tower.center.x,tower.y),40,15,Sun,1.7f);

            // The bear stands to the right of the tower — happy while it works,
            // surprised when a block slips.
            float bearSize=Mathf.Min(framed.height*0.42f,240f);
            // The bear stays startled for the whole Wrong step and for one second after any slip.
            bool startled=dead || now-_fallSlipAt<1;
            Texture2D bear=MiniArt.Get(FallArt,startled?"bear_surprised":"bear_happy");
            if (bear!=null)
            {
                float bearWidth=bearSize*bear.width/bear.height;
                // The bear is drawn only when the space right of the frame is wider than the bear
                // plus 10 px.
                if (body.xMax-framed.xMax>bearWidth+10f)
                {
                    bool cheers=reading || sinceMerge<0.8f;
                    float lift=cheers ? Mathf.Abs(Mathf.Sin(now*9))*bearSize*0.08f : Mathf.Sin(now*2)*2;
                    // With at least four animation frames, frame 3 is startled, 2 is cheering, 1
                    // is moving while asking and 0 is idle; a missing frame falls back to the
                    // static texture.
                    if (ArtFrameCount(FallArt,"bear")>=4)
                        bear=MiniArt.Get(FallArt,"anim/bear_"+(startled ? 3 : cheers ? 2 : asking && game.Moving ? 1 : 0))??bear;
                    float breathing=0.02f*Mathf.Sin(now*2.4f); Rect portrait=new Rect(framed.xMax+10f,framed.yMax-bearSize-lift,bearSize*bear.width/bear.height,bearSize);
                        // Squashed about its bottom centre, so ±2% breathing keeps its feet
                        // planted.
                        ArtSquash(portrait,bear,new Vector2(portrait.center.x,portrait.yMax),1-breathing,1+breathing,0f,Color.white);
                }
            }
            // Draws the particles queued by the Burst calls above, so it has to come last to sit
            // on top.
            DrawBits();
        }
        private void FallBlock(Rect at,int value,bool glowing,int fontSize)
        {
            Texture2D? block=null;
            Rect numberSpace;
            // The glowing texture is drawn larger than the cell (width ÷ 0.76, height ÷ 0.7) and
            // shifted up and left to fit its halo, so the digit area is set separately.
            if (glowing && (block=MiniArt.Get(FallArt,"block_falling"))!=null)
            {
                ArtSprite(new Rect(at.x-at.width*MergeSlideTime/0.76f,at.y-at.height*0.15f/0.7f,at.width/0.76f,at.height/0.7f),block,Color.white);
                numberSpace=new Rect(at.x+at.width*0.17f,at.y+at.height*0.22f,at.width*0.66f,at.height*0.5f);
            }
            else
            {
                // The colour index stays non-negative for negative values; with five colours, -1
                // gives 4.
                int colour=(value%FallBlocks.Length+FallBlocks.Length)%FallBlocks.Length;
                block=MiniArt.Get(FallArt,FallBlocks[colour])??MiniArt.Get(FallArt,"block_red");
                ArtSprite(at,block,Color.white);
                numberSpace=new Rect(at.x+at.width*0.17f,at.y+at.height*0.25f,at.width*0.66f,at.height*0.47f);
            }
            // A fresh style is made per block, and FitStyle then shrinks it to the digit area.
            GUIStyle faceStyle=new GUIStyle(_cellText!) { alignment=TextAnchor.MiddleCenter,fontSize=fontSize,wordWrap=false };
            faceStyle.normal.textColor=SignInk;
            string face=value.ToString(); UiText.Label(numberSpace,face,FitStyle(faceStyle,face,numberSpace));
        }
        private void EnsureFeedbackStyles()
        {
            // A non-null _formText shows every form style has already been built.
            if (_formText!=null) return;
            Font? body=_fonts?.Bold;
            _formText=Text(body,28,Color.white,TextAnchor.UpperLeft);
            _formText.wordWrap=true;
            _formPlaceholder=Text(body,28,new Color(Soft.r,Soft.g,Soft.b,0.5f),TextAnchor.UpperLeft);
            _formPlaceholder.wordWrap=true;
            Font? heavy=_fonts?.Heavy;
            _formKey=Text(heavy,24,Color.white,TextAnchor.MiddleCenter);
            _formKeyLit=Text(heavy,24,Ink,TextAnchor.MiddleCenter);
            _formButton=Text(body,29,Color.white,TextAnchor.MiddleCenter);
            _formButtonLit=Text(heavy,29,Ink,TextAnchor.MiddleCenter);
            // Readability boosting is applied to text and buttons only; the key styles keep their
            // 24 pt size.
            foreach(GUIStyle style in new[] { _formText,_formPlaceholder,_formButton,_formButtonLit }) Readable(style,style.fontSize,TouchTextBoost);
        }

        /// <summary>
        /// The feedback form: what to send, free text, a screenshot preview, an
        /// on-screen keyboard, and Send and Cancel.
        /// </summary>
        private void DrawFeedbackForm(float width, float height)
        {
            EnsureFeedbackStyles();
            FeedbackForm form = _player.Feedback;
            const int TextLimit=1000;
            // Each keyboard row takes 44 px.
            float keyboard=FeedbackForm.Keys.Length*44f;
            float paper=Mathf.Min(1300f,width-60f);
            // The text box height is held between 96 and 170 px.
            float wanted=Mathf.Clamp(height-CardWidth-keyboard*0.4f,96f,170f);
            // Paper height adds a 132 px header, the text box, a 20 px gap, the keyboard, 70 px of
            // buttons and a 64 px status strip.
            float papery=132f+wanted+20f+keyboard+70f+64f;
            // Centred vertically, but never closer than 40 px to the top.
            Rect paperAt=new Rect(width/2f-paper/2f,Mathf.Max(40f,(height-papery)/2f),paper,papery);
            Panel(paperAt,new Color(Ink.r,Ink.g,Ink.b,1f),true);
            // A mail-red pennant for the title, over the paper's top edge.
            string title=_text.Get("feedback.form.title");
            // The pennant hangs 28 px above the paper, sized to the title plus 56 px.
            Rect pennant=new Rect(paperAt.x+30f,paperAt.y-28f,_tag.CalcSize(new GUIContent(title)).x+56f,56f);
            Panel(pennant,MailRed,false);
            FormLabel(pennant,title,_tag);
            // Invariant culture fixes the date and time digits whatever the device locale.
            string when=_text.Format("feedback.form.when",form.When.ToString("dd/MM/yyyy",CultureInfo.InvariantCulture),form.When.ToString("HH:mm",CultureInfo.InvariantCulture));

            float whenWidth=_small.CalcSize(new GUIContent(when)).x;
            FormLabel(new Rect(paperAt.xMax-36f-whenWidth,paperAt.y+24f,whenWidth,40f),when,_small);

            float y=paperAt.y+74f;
            string kindTitle=_text.Get("feedback.form.kind");
            float kindWidth=_choice.CalcSize(new GUIContent(kindTitle)).x;
            const float KindPad=44f;
            const float KindGap=12f;
            const float KindHeight=52f;
            // In keyboard/pad mode the chosen kind shows arrows to step through the
            // kinds; touch taps a chip directly.
            bool padSelect=form.Row==0 && !TouchControls.Live;
            string[] chip=new string[FeedbackForm.Kinds.Length];
            float natural=0;
            // Total chip width includes padding and gap; only in pad mode does the selected chip
            // gain arrows, which widen it.
            for (int i=0; i<chip.Length; i++) { FeedbackKind kind=FeedbackForm.Kinds[i]; chip[i]=_text.Get(KindKey(kind)); if (padSelect && kind==form.Kind) chip[i]="‹  "+chip[i]+"  ›"; natural+=_choice.CalcSize(new GUIContent(chip[i])).x+KindPad+KindGap; }
            float wantedWidth=paperAt.width-72f;
            // The kind title shares the row only if it fits beside the chips; otherwise it is
            // skipped and the chips start at the margin.
            bool kindSameRow=natural+kindWidth+CardPad<=wantedWidth;
            // When chips overflow, their fonts scale down. For example, a natural width of 1300 in
            // 1000 gives 0.77, so a 30 pt font becomes 23, never below 12.
            float shrink=Mathf.Min(1f,wantedWidth/Mathf.Max(1f,natural));
            // Chip styles are copied once, but their font size is recomputed every frame from the
            // shrink factor.
            if (_kindChip==null) _kindChip=new GUIStyle(_choice);
            if (_kindChipLit==null) _kindChipLit=new GUIStyle(_choiceSelected);
            _kindChip.fontSize=Mathf.Max(12,Mathf.FloorToInt(_choice.fontSize*shrink));
            _kindChipLit.fontSize=Mathf.Max(12,Mathf.FloorToInt(_choiceSelected.fontSize*shrink));
            if (kindSameRow) FormLabel(new Rect(paperAt.x+36f,y,kindWidth,KindHeight),kindTitle,_choice);
            float x=paperAt.x+36f+(kindSameRow?kindWidth+CardPad:0);
            for (int i=0; i<chip.Length; i++)
            {
                FeedbackKind kind=FeedbackForm.Kinds[i];
                float chipWidth=_kindChip.CalcSize(new GUIContent(chip[i])).x+KindPad*shrink;
                Rect choose=new Rect(x,y,chipWidth,52f);
                bool selected=kind==form.Kind;
                // The selected chip is white in pad mode and Sun under touch.
                Panel(choose,selected?(padSelect?Color.white:Sun):new Color(1,1,1,0.1f),false);
                FormLabel(new Rect(choose.x+CardDot*shrink,choose.y,choose.width-CardDot*shrink,choose.height),chip[i],selected?_kindChipLit:_kindChip);

                // Copies the loop value so each chip's lambda keeps its own kind.
                FeedbackKind picked=kind; Tap(choose,new TapAction{Run=()=>form.SetKind(picked)}); x+=chipWidth+12*shrink;
            }
            y+=KindHeight+18f;

            const float PreviewWidth=240f;
            // Leaves room for the 240 px preview and three 36 px margins.
            float typingWidth=paperAt.width-108f-PreviewWidth;
            Rect typing=new Rect(paperAt.x+36,y,typingWidth,wanted);
            Panel(typing,new Color(1,1,1,0.08f),false);
            Rect type=new Rect(typing.x+18,typing.y+12f,typing.width-36,typing.height-24);
            if (string.IsNullOrEmpty(form.Text)) FormLabel(type,_text.Get(PlaceholderKey(form.Kind)),_formPlaceholder);
            else
            {
                // The cursor shows for CardPopSeconds of every second.
                string letter=Mathf.Repeat(Time.unscaledTime,1)<CardPopSeconds?"|":" ";
                FormLabel(type,Tail(form.Text+letter,type),_formText);
            }
            string count=form.Text.Length+" / "+TextLimit;
            float countWidth=_footer.CalcSize(new GUIContent(count)).x;
            FormLabel(new Rect(typing.xMax-countWidth-12f,typing.yMax-30f,countWidth,28),count,_footer);
            // The preview is capped at 135 px and leaves 34 px under it for its caption.
            float previewHeight=Mathf.Min(wanted-34f,135f);
            Rect preview=new Rect(typing.xMax+36f,y,PreviewWidth,previewHeight);
            if (form.Screenshot!=null) { Panel(new Rect(preview.x-4,preview.y-4,preview.width+8,preview.height+8),Soft,false); GUI.DrawTexture(preview,form.Screenshot,ScaleMode.ScaleToFit); }
            else Panel(preview,new Color(1,1,1,0.08f),false);
            FormLabel(new Rect(preview.x,preview.yMax+4,preview.width,30),_text.Get(form.Screenshot!=null?"feedback.form.screenshot":"feedback.form.no_screenshot"),_footer); y+=wanted+20f;

            for (int i=0; i<FeedbackForm.Keys.Length; i++)
            {
                string row=FeedbackForm.Keys[i]; float[] widths=new float[row.Length]; float rowWidth=0;
                // Space is 208 px, backspace and newline are 124.8 px, and other keys are 52 px,
                // each followed by a 6 px gap; the row is centred on that total.
                for (int k=0; k<row.Length; k++) { widths[k]=row[k]==' '?208f : row[k] == '\b' || row[k] == '\n' ? 52f * 2.4f : 52; rowWidth+=widths[k]+6; }
                float offset=paperAt.center.x-rowWidth/2;
                for (int k=0; k<row.Length; k++)
                {
                    Rect key=new Rect(offset,y+i*44,widths[k],38);
                    // Row 0 is the kind chips, keyboard rows are 1 onward, and the buttons use
                    // ButtonsRow.
                    bool lit=form.Row==i+1 && form.Column==k;
                    Panel(key,lit?Sun:new Color(1,1,1,0.12f),lit);
                    FormLabel(key,FormKeyLabel(row[k]),lit?_formKeyLit:_formKey);
                    // The tap passes the key's character, including backspace and newline, as
                    // text.
                    Tap(key,new TapAction{Text=row[k].ToString()});
                    offset+=widths[k]+6;
                }
            }
            y+=keyboard+12f;

            string[] buttons={_text.Get("feedback.form.send"),_text.Get("feedback.form.cancel")};
            // Two 280 px buttons 320 px apart span from 300 px left of centre to 300 px right of
            // it.
            float firstButton=paperAt.center.x-300f;
            for (int i = 0; i < buttons.Length; i++)
            {
                Rect at=new Rect(firstButton+i*320,y,280,54f);
                bool lit=form.Row==form.ButtonsRow && form.Column==i;
                Panel(at,lit?Sun:i==0?new Color(Done.r,Done.g,Done.b,0.35f):new Color(1,1,1,0.1f),lit);
                FormLabel(at,buttons[i],lit?_formButtonLit:_formButton);

                if (i==0) Tap(at,new TapAction{Run=()=>form.SendNow(Time.time)});

                else Tap(at,new TapAction{Run=form.Close});
            }

            // A failure or a "message sent" the player just sent explains itself;
            // otherwise the strip says how to fill the form this device offers.
            string? status=form.MessageKey!=null && Time.time<form.MessageUntil?_text.Get(form.MessageKey):null;
            // A live message uses the small style in red; otherwise the footer style shows the
            // hint.
            GUIStyle hint=new GUIStyle(status!=null?_small:_footer) { wordWrap=true,alignment=TextAnchor.MiddleCenter };
            if (status!=null) hint.normal.textColor=MailRed;
            // The hint depends on whether touch is live or the input uses keyboard and mouse;
            // otherwise it falls back to the pad hint.
            if (status==null) status=_text.Get(TouchControls.Live?"feedback.form.hint_touch":_input!=null && _input.UsesKeyboardMouse?"feedback.form.hint_keyboard":"feedback.form.hint_pad");

            FormLabel(new Rect(paperAt.x+36,paperAt.yMax-62,paperAt.width-72,52),status,hint);
        }

        private static void FormLabel(Rect rect,string text,GUIStyle style) { UiText.Label(rect,text,style); }
        /// <summary>
        /// Fits as much of the player's writing as the box can hold, keeping the tail
        /// (where they are typing) so the cursor stays in view.
        /// </summary>
        private string Tail(string text,Rect box)
        {
            string shown=text;
            while (shown.Length>40 && _formText!.CalcHeight(new GUIContent(shown),box.width)>box.height) shown="…"+shown.Substring(Mathf.Min(shown.Length-1,21));
            return shown;
        }
        /// <summary>
        /// Key 8 is backspace, and newline is labelled as Send.
        /// </summary>
        private string FormKeyLabel(char key) => key==' ' ? _text.Get("q.typed.space") : key==8 ? "⌫" : key=='\n' ? _text.Get("feedback.form.send") : key.ToString();
        /// <summary>
        /// Any kind other than Complaint or Suggestion maps to the bug key, and PlaceholderKey
        /// below follows the same rule.
        /// </summary>
        private static string KindKey(FeedbackKind kind) => kind switch { FeedbackKind.Complaint=>"feedback.kind.complaint",FeedbackKind.Suggestion=>"feedback.kind.suggestion", _=>"feedback.kind.bug" };
        private static string PlaceholderKey(FeedbackKind kind) => kind switch { FeedbackKind.Complaint=>"feedback.form.placeholder_complaint",FeedbackKind.Suggestion=>"feedback.form.placeholder_suggestion", _=>"feedback.form.placeholder_bug" };
    }
}
