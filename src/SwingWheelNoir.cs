/*
 * Draws two radial pickers with Unity's immediate-mode GUI: an ability wheel whose slots can be
 * locked, refused, pulsed or animated by a reveal, and a monochrome gun wheel. Both draw only
 * during Repaint, scale every length by k = screen height / 720, and centre the wheel slightly
 * above mid-screen. Wedge, tip, halo, hub, ring, diamond and padlock shapes are rasterised on the
 * CPU at the current k and cached, some in a keyed dictionary and the rest in single fields. When
 * k changes, Forget destroys them all so the next draw rebakes at the new size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    public static class SwingWheelNoir
    {
        public static bool On=true;

        /// <summary>
        /// The dark and light base colours of every glyph; slot tints are blended toward or into
        /// these by Light, Deep and Dark.
        /// </summary>
        private static readonly Color Ink=new Color(0.031f,0.031f,0.039f);
        private static readonly Color Paper=new Color(0.953f,0.914f,0.761f);

        /// <summary>
        /// All lengths below are pixels on a 720-pixel-high screen and are multiplied by k before
        /// use. Wedges run from Ri to Ro, and the hub (HubR 88) leaves a 14-unit band of backdrop
        /// before them.
        /// </summary>
        private const float Ro=250f;
        private const float Ri=102f;
        private const float Gap=3f;
        private const float Inset=5f;
        private const float RuleW=1.5f;
        private const float Edge=3f;
        /// <summary>
        /// How far a chosen wedge slides out along its bisector; Chosen wedge textures are baked
        /// already shifted by this amount.
        /// </summary>
        private const float StepOut=13f;
        /// <summary>
        /// Radius of a slot's label centre, just inside the ring's midpoint of 176.
        /// </summary>
        private const float LabelR=172f;
        private const float HubR=88f;
        /// <summary>
        /// Radius of the rule drawn on the hub, 4.75 units inside the hub's edge.
        /// </summary>
        private const float HubRule=83.25f;
        private const float AboveMiddle=26f;
        private const float Small=24f;
        private const float Big=40f;

        /// <summary>
        /// Built lazily at the current k and released by Forget; _style is a single GUIStyle
        /// reconfigured on every text call.
        /// </summary>
        private static Texture2D _hub;
        private static Texture2D _hubRing;
        private static Texture2D _lock;
        private static Texture2D _diamond;
        private static GUIStyle _style;

        /// <summary>
        /// Short action word shown under the hub for the named set; any other name gives null, and
        /// Draw then shows no hint line.
        /// </summary>
        private static string Verb(string set)
        {
            switch(set)
            {
            case"SWING":return"WEB";
            case"SPEED":return"DASH";
            case"FLIGHT":return"FLY";
            case"ELECTRIC":return"SHOCK";
            case"GUNNER":return"SHOOT";
            case"FIRE":return"BURN";
            }
            return null;
        }

        /// <summary>
        /// Draws the ability wheel for the first n slots. shown is a 0–1 fade multiplied into
        /// almost every alpha, usable and refused are asked per slot index, and rv drives the
        /// reveal animation.
        /// </summary>
        public static void Draw(SwingAbilityWheel.Slot[] slots,int n,int highlight,float shown,Func<int,bool> usable,Func<int,bool> refused,bool storyLocked,Vector2 aim=default(Vector2),float deadzone=1f,string pulse=null,in SwingAbilityWheel.Reveal rv=default(SwingAbilityWheel.Reveal))
        {
            // Draws only in Repaint, so layout and input passes return at once, as does an empty
            // wheel.
            if(Event.current.type!=EventType.Repaint||n<=0)return;
            float s=Screen.width,h=Screen.height,k=h/720f;
            // _k starts at -1, so the first call always runs Forget and records k; a resolution
            // change later rebakes every cached texture.
            if(!Mathf.Approximately(k,_k))Forget(k);
            //Pulled a hair above the middle -- an even wheel reads as sitting lower, so its centre sits that much higher.
            Vector2 m=new Vector2(s*0.5f,h*0.5f-AboveMiddle*k);
            Color prev=GUI.color;
            // When true, slot weights come from the reveal rather than the highlight, the tip
            // follows rv.tipDeg, and the bottom prompt is not drawn.
            bool show=rv.on&&!rv.his;

            // Dims the whole screen behind the wheel, fading with shown.
            GUI.color=new Color(0f,0f,0f,0.18f*shown);
            GUI.DrawTexture(new Rect(0,0,s,h),Texture2D.whiteTexture);

            // Saved so the throb scaling below can be undone; the prompt is drawn after the
            // restore and so is never scaled.
            Matrix4x4 keep=GUI.matrix;
            if(show&&!Mathf.Approximately(rv.scale,1f))GUIUtility.ScaleAroundPivot(new Vector2(rv.scale,rv.scale),m);  //the flick's throb, about the hub.

            Font face=SwingUI.Face;

            // Bounded by both n and the array length, so a short array just draws fewer wedges.
            for(int i=0;i<n&&i<slots.Length;i++)
            {
                bool hot=i==highlight;
                bool lit=rv.on&&i==rv.slot;
                // lk is the reveal's light level for the lit slot and 1 for every other slot; at 0
                // the slot counts as unusable and is drawn locked.
                float lk=lit?rv.light:1f;
                bool usable1=usable(i)&&lk>0f;
                bool ready=usable1&&!refused(i);
                // A story-locked slot that is not usable gets no name, so its wedge shows only the
                // padlock.
                string nm=storyLocked&&!usable1?null:slots[i].name;

                // Weight of the step-out. During a reveal the revealed slot takes rv.lift, the
                // slot it came from takes 1 - rv.swing (returning to 0 as the swing completes),
                // and the rest take 0. Otherwise only the highlighted slot takes 1.
                float w=show?i==rv.slot?rv.lift:i==rv.from?1f-rv.swing:0f:hot?1f:0f;
                // Unusable slots get 0, so they never take the Chosen look.
                float wa=usable1?Mathf.Clamp01(w):0f;
                float pu=lit&&rv.perk<0?rv.pop:1f;

                // An unusable slot is a single locked layer at full fade.
                if(!usable1)One(slots[i],i,n,Look.Locked,k,m,shown,shown,0f,ready,nm,pulse,1f,face);
                else
                {
                    // While a slot lights up, its locked layer fades out under the usable layers.
                    // At lk 0.5 the locked wedge keeps full ground alpha (0.5*3 clamped to 1)
                    // while its padlock is at half alpha.
                    if(lk<1f)One(slots[i],i,n,Look.Locked,k,m,shown*Mathf.Clamp01((1f-lk)*3f),shown*(1f-lk),0f,false,null,null,1f,face);
                    // The plain layer fades out as wa rises, its ground tripled so it stays solid
                    // until wa passes 2/3; while the slot is still lighting up, lk sets its ground
                    // instead.
                    if(wa<1f)One(slots[i],i,n,Look.Plain,k,m,shown*(lk>=1f?Mathf.Clamp01((1-wa)*3):lk),shown*lk*(1f-wa),0f,ready,nm,pulse,pu,face);
                    // The chosen layer fades in with wa and is stepped out by w.
                    if(wa>0f)One(slots[i],i,n,Look.Chosen,k,m,shown*lk*wa,shown*lk*wa,w,ready,nm,pulse,pu,face);
                    if(lit&&rv.flash>0f)
                    {
                        // Burst wedges are baked without an offset, so the flash is moved out by
                        // hand along the same bisector (sin, -cos) by the slot's current step.
                        var sh=Wedge(i,n,Look.Burst,k,slots[i].tint);
                        float flg=StepOut*k*Mathf.Max(w,0f);
                        float ang=i*(360f/n)*Mathf.Deg2Rad;
                        GUI.color=new Color(1f,1f,1f,(rv.perk>=0?0.3f:0.85f)*rv.flash*shown);
                        GUI.DrawTexture(new Rect(m.x+sh.r.x+Mathf.Sin(ang)*flg,m.y+sh.r.y-Mathf.Cos(ang)*flg,sh.r.width,sh.r.height),sh.t);
                    }
                }

                // Slot 0 sits at angle 0, whose bisector (0,-1) points up on screen, so the perks
                // row is placed straight above it. With w and wa both 1, labR = 172 + 13 + 63.5 =
                // 248.5, just inside Ro.
                if(i==0)
                {
                    float labR=LabelR+StepOut*w+Mathf.Lerp(56f,63.5f,wa);
                    Vector2 lp=new Vector2(m.x,m.y-labR*k);
                    Color pc=Color.Lerp(Light(slots[0].tint),Deep(slots[0].tint),wa);
                    // Perk colour shifts from light to deep tint as the slot is chosen, and halves
                    // in alpha when the slot is not ready.
                    SwingAbilityWheel.DrawPerks(lp,Mathf.Lerp(Small,19f,wa)*k,4f*k,pc,shown*(ready?1f:0.5f),rv);
                }
            }

            //The hub, with its rule in the highlighted slot's hue.
            float hb=HubR*k;
            GUI.color=new Color(1f,1f,1f,shown);
            // The 2-pixel margin matches Hub's texture size of 2*HubR*k + 4.
            GUI.DrawTexture(new Rect(m.x-hb-2,m.y-hb-2,hb*2+4,hb*2+4),Hub(k));
            // The ring texture is white, so GUI.color alone sets its hue: the highlighted slot's
            // light tint if usable, else white.
            Color hub=highlight>=0&&highlight<slots.Length&&usable(highlight)?Light(slots[highlight].tint):Color.white;
            GUI.color=new Color(hub.r,hub.g,hub.b,shown);
            GUI.DrawTexture(new Rect(m.x-hb-2,m.y-hb-2,hb*2+4,hb*2+4),HubRing(k));
            GUI.color=new Color(1f,1f,1f,shown);

            //The stick, where there is one: a diamond inside the hub's rule.
            if(aim.magnitude>=deadzone)
            {
                // Stick y points up but GUI y points down, hence the flip.
                Vector2 d=new Vector2(aim.x,-aim.y);
                // The diamond centre travels at most 73.25 units from the hub centre; with its
                // 7-unit half-width its far point reaches 80.25, inside the rule at 83.25.
                float at=Mathf.Clamp01(d.magnitude)*73.25f*k;
                Vector2 c=m+d.normalized*at;
                float diameter=14f*k;
                GUI.color=new Color(1f,1f,1f,shown);
                GUI.DrawTexture(new Rect(c.x-diameter*0.5f,c.y-diameter*0.5f,diameter,diameter),Diamond(k));
            }

            if(show)
            {
                // During a reveal the tip turns in n*7 steps rather than whole slots. For n = 6
                // that is 42 steps of about 8.57°, so tipDeg 370 repeats to 10 and rounds to step
                // 1. At 359° the rounding gives 42, and the modulo wraps it to 0.
                int ns=n*7;
                // Each step index is its own cache entry, so a full turn can bake up to n*7 tip
                // textures.
                var t=Tip(Mathf.RoundToInt(Mathf.Repeat(rv.tipDeg,360f)/(360f/ns))%ns,ns,k);
                GUI.color=new Color(1f,1f,1f,shown);
                GUI.DrawTexture(new Rect(m.x+t.r.x,m.y+t.r.y,t.r.width,t.r.height),t.t);
            }
            else if(highlight>=0&&highlight<n)
            {
                // Drawn with the white, shown-faded GUI.color left by the hub or diamond code
                // above.
                var tk=Tip(highlight,n,k);
                GUI.DrawTexture(new Rect(m.x+tk.r.x,m.y+tk.r.y,tk.r.width,tk.r.height),tk.t);
            }

            // A highlighted slot shows its name if usable, "LOCKED" if story-locked, and its name
            // otherwise; no highlight shows a dash.
            string hubName=highlight>=0&&highlight<slots.Length?usable(highlight)?slots[highlight].name:storyLocked?"LOCKED":slots[highlight].name:"—";
            string hubHint=highlight>=0&&highlight<slots.Length&&usable(highlight)&&!refused(highlight)?Verb(slots[highlight].name):null;
            // A usable but refused slot replaces the verb with "NOT NOW".
            if(highlight>=0&&highlight<slots.Length&&usable(highlight)&&refused(highlight))hubHint="NOT NOW";

            float big=Big*k;
            // The name is raised further (1.05 instead of 0.6 of its size) when a hint line sits
            // under it.
            Label(new Rect(m.x-hb,m.y-big*(hubHint!=null?1.05f:0.6f),hb*2,big*1.2f),hubName,big,new Color(1,1,1,shown),face);
            if(hubHint!=null)
            {
                float small=Small*k;
                if(hubHint=="NOT NOW")Label(new Rect(m.x-hb,m.y+6*k,hb*2,small*1.4f),hubHint,small,new Color(1,1,1,0.7f*shown),face);
                else
                {
                    // Button glyph, gap and verb are measured together and the whole row is
                    // centred under the hub.
                    float kw=SwingGlyph.Width(SwingBtn.RT,"LEFT CLICK");
                    float vw=Measure(hubHint,small,face);
                    float gap=8f*k;
                    float lft=m.x-(kw+gap+vw)*0.5f;
                    float cy=m.y+22f*k;
                    SwingGlyph.Draw(new Vector2(lft+kw*0.5f,cy),SwingBtn.RT,"LEFT CLICK",SwingGesture.Press,new Vector2(),shown);
                    Label(new Rect(lft+kw+gap,cy-small*0.7f,vw+4,small*1.4f),hubHint,small,new Color(1,1,1,shown),face,TextAnchor.MiddleLeft);
                }
            }
            // GUI.color and GUI.matrix are both restored here, before the prompt.
            GUI.color=prev;
            GUI.matrix=keep;

            // Without a pad the prompt also lists the number keys.
            if(!show)SwingUI.Prompt(s*0.5f,h*0.87f,SwingPrompt.Key("LB","TAB"),SwingPrompt.Pad?"LET GO TO CHOOSE":"LET GO TO CHOOSE  ·  1-6",Paper);
        }

        /// <summary>
        /// Draws one layer of one slot. ground is the wedge's alpha and shown the alpha of halo,
        /// label, icon and padlock; step is the Chosen look's step-out weight, and lit dims the
        /// icon and label when false.
        /// </summary>
        private static void One(SwingAbilityWheel.Slot slot,int i,int n,Look look,float k,Vector2 mid,float ground,float shown,float step,bool lit,string name,string pulse,float iconK,Font face)
        {
            var w=Wedge(i,n,look,k,slot.tint);
            float center=i*(360f/n)*Mathf.Deg2Rad;
            Vector2 bis=new Vector2(Mathf.Sin(center),-Mathf.Cos(center));
            // The Chosen texture already includes a full StepOut, so this pulls it back by the
            // missing fraction: at step 0.5 the offset is -6.5k, leaving the wedge 6.5k out.
            Vector2 off=look==Look.Chosen?bis*StepOut*k*(step-1f):Vector2.zero;

            GUI.color=new Color(1,1,1,ground);
            GUI.DrawTexture(new Rect(mid.x+w.r.x+off.x,mid.y+w.r.y+off.y,w.r.width,w.r.height),w.t);

            // The halo pulses only on non-locked layers of the slot whose name matches pulse. It
            // uses unscaled time, so it keeps pulsing while the game is paused, with a period of
            // 2π/7, about 0.9 s.
            if(pulse!=null&&look!=Look.Locked&&slot.name==pulse)
            {
                float ph=0.5f+0.5f*Mathf.Sin(Time.unscaledTime*7f);
                var halo=Halo(i,n,look==Look.Chosen,k);
                GUI.color=new Color(1,1,1,(0.45f+0.55f*ph)*shown);
                GUI.DrawTexture(new Rect(mid.x+halo.r.x,mid.y+halo.r.y,halo.r.width,halo.r.height),halo.t);
            }

            // Label centre on the bisector, pushed out with the wedge when chosen.
            Vector2 lc=mid+bis*(LabelR+(look==Look.Chosen?StepOut*step:0f))*k;
            if(look==Look.Locked)
            {
                float s=22f*k;
                float hh=26f*k;
                // When a name is shown, the padlock moves up 20k and the name sits below on an ink
                // plate at least as wide as the hub radius.
                Vector2 g=name!=null?lc+new Vector2(0,-20*k):lc;
                if(name!=null)
                {
                    float w2=Mathf.Max(HubR*k,Measure(name,Small*k,face)+18*k);
                    GUI.color=new Color(Ink.r,Ink.g,Ink.b,shown);
                    GUI.DrawTexture(new Rect(lc.x-w2*0.5f,lc.y+2*k,w2,34*k),Texture2D.whiteTexture);
                    GUI.color=Color.white;
                    Label(new Rect(lc.x-w2*0.5f,lc.y+2*k,w2,34*k),name,Small*k,new Color(1,1,1,shown),face);
                }
                GUI.color=new Color(1,1,1,shown);
                GUI.DrawTexture(new Rect(g.x-s*0.5f,g.y-hh*0.5f,s,hh),Lock(k));
            }
            else if(name!=null)
            {
                bool big=look==Look.Chosen;
                float size=big?Big*k:Small*k;
                Texture2D ic=SwingWheelIcons.Ability(slot.name);
                float box=(big?46f:34f)*k;
                // With an icon, the label moves down by 0.55 of this gap and the icon moves up by
                // it.
                float gap=ic!=null?box*0.55f:0f;
                Color kap=big?new Color(Ink.r,Ink.g,Ink.b,shown):new Color(1,1,1,(lit?1f:0.5f)*shown);
                if(ic!=null)
                {
                    Color tint=big?Deep(slot.tint):Light(slot.tint);
                    GUI.color=new Color(tint.r,tint.g,tint.b,(lit?1f:0.45f)*shown);
                    float sz=box*iconK;
                    // Icon centre is lc.y - gap - 0.12*box. For a chosen slot, box 46k and gap
                    // 25.3k put it about 30.8k above the label centre point; iconK scales only the
                    // drawn size, not this position.
                    float ib=lc.y-gap-box*0.62f+box*0.5f;
                    GUI.DrawTexture(new Rect(lc.x-sz*0.5f,ib-sz*0.5f,sz,sz),ic,ScaleMode.ScaleToFit);
                    GUI.color=Color.white;
                }
                Label(new Rect(lc.x-120*k,lc.y+gap*0.55f-size*0.75f,240*k,size*1.5f),name,size,kap,face);
            }
        }

        /// <summary>
        /// Draws the gun wheel, one mono wedge per name. mark and rounds are optional per-index
        /// callbacks, inHand marks the held gun, and want, when in range, pulses that wedge and
        /// names it in the prompt.
        /// </summary>
        public static void DrawGuns(string[] names,int highlight,int inHand,Func<int,Texture2D> mark,Func<int,string> rounds,Vector2 aim,float deadzone,int want)
        {
            int n=names?.Length??0;
            if(Event.current.type!=EventType.Repaint||n<=0)return;
            float s=Screen.width,h=Screen.height,k=h/720f;
            if(!Mathf.Approximately(k,_k))Forget(k);

            Vector2 m=new Vector2(s*0.5f,h*0.5f-AboveMiddle*k);
            Color prev=GUI.color;

            Font face=SwingUI.Face;
            var lit=Color.white;
            var dark=new Color(Ink.r,Ink.g,Ink.b);
            // The backdrop here has a fixed alpha with no fade.
            GUI.color=new Color(0f,0f,0f,0.18f);
            GUI.DrawTexture(new Rect(0,0,s,h),Texture2D.whiteTexture);

            for(int i=0;i<n;i++)
            {
                bool hot=i==highlight;
                Look look=hot?Look.Chosen:Look.Plain;
                // Passing white with mono selects the Mono cache entries, whose Plain and Chosen
                // bakes ignore the tint.
                var w=Wedge(i,n,look,k,lit,mono:true);
                GUI.color=lit;
                GUI.DrawTexture(new Rect(m.x+w.r.x,m.y+w.r.y,w.r.width,w.r.height),w.t);

                if(i==want)
                {
                    float pt=0.5f+0.5f*Mathf.Sin(Time.unscaledTime*7f);
                    var halo=Halo(i,n,hot,k);
                    GUI.color=new Color(1,1,1,0.45f+0.55f*pt);
                    GUI.DrawTexture(new Rect(m.x+halo.r.x,m.y+halo.r.y,halo.r.width,halo.r.height),halo.t);
                }

                float rad=i*(360f/n)*Mathf.Deg2Rad;
                Vector2 bis=new Vector2(Mathf.Sin(rad),-Mathf.Cos(rad));
                Vector2 c=m+bis*(LabelR+(hot?StepOut:0f))*k;
                Color kap=hot?dark:lit;

                //Shape, name, then the rounds, stacked as one block so the block is what centres in the wedge.
                var mk=mark!=null?mark(i):null;
                float mb=(hot?60f:50f)*k;
                float nsz=(hot?Big:Small)*k;
                float rsz=15f*k;
                float gap=3f*k;
                // Block height decides the top so the stack centres on c. For a hot slot with a
                // mark: 60 + 3 + 40 + 3 + 15 = 121 units, so the block starts 60.5k above c.
                float blk=(mk!=null?mb+gap:0f)+nsz+gap+rsz;
                float top=c.y-blk*0.5f;
                if(mk!=null)
                {
                    GUI.color=kap;
                    GUI.DrawTexture(new Rect(c.x-mb,top,mb*2,mb),mk,ScaleMode.ScaleToFit);
                    top+=mb+gap;
                }
                Label(new Rect(c.x-120*k,top-nsz*0.2f,240*k,nsz*1.4f),names[i],nsz,kap,face);
                top+=nsz+gap;
                var word=i==inHand?"IN HAND":rounds!=null?rounds(i):null;
                if(word!=null)Label(new Rect(c.x-120*k,top-rsz*0.2f,240*k,rsz*1.4f),word,rsz,new Color(kap.r,kap.g,kap.b,0.75f),face);
            }

            float hb=HubR*k;
            GUI.color=lit;
            GUI.DrawTexture(new Rect(m.x-hb-2,m.y-hb-2,hb*2+4,hb*2+4),Hub(k));
            // The ring stays white here, with no tint.
            GUI.DrawTexture(new Rect(m.x-hb-2,m.y-hb-2,hb*2+4,hb*2+4),HubRing(k));

            //The stick, a diamond inside the hub's ring.
            if(aim.magnitude>=deadzone)
            {
                Vector2 d=new Vector2(aim.x,-aim.y);
                Vector2 c=m+d.normalized*Mathf.Clamp01(d.magnitude)*73.25f*k;
                float dm=14f*k;
                GUI.DrawTexture(new Rect(c.x-dm*0.5f,c.y-dm*0.5f,dm,dm),Diamond(k));
            }

            bool has=highlight>=0&&highlight<n;
            if(has)
            {
                var tip=Tip(highlight,n,k);
                GUI.DrawTexture(new Rect(m.x+tip.r.x,m.y+tip.r.y,tip.r.width,tip.r.height),tip.t);
            }
            float big=Big*k;
            float small=Small*k;
            var hand=has&&rounds!=null?rounds(highlight):null;
            // The rounds text for the highlighted gun goes under its name in the hub, and the name
            // moves up to make room.
            Label(new Rect(m.x-hb,m.y-big*(hand!=null?1.05f:0.6f),hb*2,big*1.2f),has?names[highlight]:"—",big,lit,face);
            if(hand!=null)Label(new Rect(m.x-hb,m.y+6*k,hb*2,small*1.4f),hand,small,new Color(1f,1f,1f,0.7f),face);

            GUI.color=prev;
            // The prompt points at the wanted gun if want is a valid index, otherwise asks the
            // player to let go.
            string step=want>=0&&want<n?(SwingPrompt.Pad?"POINT AT ":"MOUSE TO ")+names[want]+"  ·  LET GO":"LET GO TO CHOOSE";
            SwingUI.Prompt(s*0.5f,h*0.87f,SwingPrompt.Key("RB","ALT"),step,Paper);
        }

        /// <summary>
        /// A single style object is reused and reconfigured by each call, so its result must be
        /// used before the next Style, Measure or Label call. Font size is rounded and kept at
        /// least 1.
        /// </summary>
        private static GUIStyle Style(float size,Font face,TextAnchor a)
        {
            if(_style==null)_style=new GUIStyle{wordWrap=false,clipping=TextClipping.Overflow};
            _style.font=face;_style.fontSize=Mathf.Max(1,Mathf.RoundToInt(size));_style.alignment=a;
            return _style;
        }
        private static float Measure(string s,float size,Font face)=>Style(size,face,TextAnchor.MiddleCenter).CalcSize(new GUIContent(s)).x;
        private static void Label(Rect r,string txt,float size,Color c,Font face,TextAnchor a=TextAnchor.MiddleCenter)
        {
            var st=Style(size,face,a);
            st.normal.textColor=c;
            GUI.Label(r,txt,st);
        }
        /// <summary>
        /// Destroys every cached texture, baked or single, and records the scale they will next be
        /// built at.
        /// </summary>
        private static void Forget(float k)
        {
            foreach(var v in _baked.Values)if(v.t!=null)UnityEngine.Object.Destroy(v.t);
            _baked.Clear();
            if(_hub!=null)UnityEngine.Object.Destroy(_hub);
            if(_lock!=null)UnityEngine.Object.Destroy(_lock);
            if(_diamond!=null)UnityEngine.Object.Destroy(_diamond);
            if(_hubRing!=null)UnityEngine.Object.Destroy(_hubRing);
            _diamond=null;_lock=null;_hubRing=null;_hub=null;
            _k=k;
        }

        private static Texture2D New(int w,int h)
        {
            // Each side is at least one pixel; no mipmaps, clamped edges and bilinear filtering
            // suit a GUI sprite drawn at baked size.
            var t=new Texture2D(Mathf.Max(1,w),Mathf.Max(1,h),TextureFormat.RGBA32,false);
            t.wrapMode=TextureWrapMode.Clamp;
            t.filterMode=FilterMode.Bilinear;
            //Not destroyed with the object: this is a GUI sprite, and a scene change must not take a wheel glyph with it.
            t.hideFlags=HideFlags.HideAndDontSave;
            return t;
        }

        /// The colour space IMGUI presents in. A pixel a shader did not write is taken AS SENT, so baking these glyphs in gamma and displaying in Linear read too dark.
        private static Color Out(Color c)
        {
            // In gamma space colours pass through unchanged; in linear space only RGB is
            // converted, since alpha carries pixel coverage.
            if(QualitySettings.activeColorSpace!=ColorSpace.Linear)return c;
            Color l=new Color(c.r,c.g,c.b).linear;
            return new Color(l.r,l.g,l.b,c.a);
        }

        /// <summary>
        /// Light moves a tint 25% toward white, Deep scales it to 62%, and Dark adds 24% of it onto
        /// Ink.
        /// </summary>
        private static Color Light(Color t)=>Color.Lerp(t,Color.white,0.25f);
        private static Color Deep(Color t)=>new Color(t.r*0.62f,t.g*0.62f,t.b*0.62f);
        private static Color Dark(Color t)=>new Color(Ink.r+t.r*0.24f,Ink.g+t.g*0.24f,Ink.b+t.b*0.24f);

        /// <summary>
        /// The Look value is part of a wedge's cache key, so each look of a slot bakes separately.
        /// </summary>
        private enum Look{Plain,Chosen,Locked,Halo,Burst}
        private enum Bake{Wedge,Mono,Tip,Halo}
        /// <summary>
        /// Keys are kind, wedge count, slot index, and a variant (the look, the halo's stepped
        /// flag, or 0 for tips). Tint is not in the key, so a slot's baked colours stay until
        /// Forget clears the cache.
        /// </summary>
        private static readonly Dictionary<(Bake k,int n,int i,int s),(Texture2D t,Rect r)> _baked=new Dictionary<(Bake,int,int,int),(Texture2D,Rect)>();
        private static float _k=-1f;

        /// <summary>
        /// Returns a texture and its rect relative to the wheel centre for slot i of n, baking on
        /// first use. Slot i's bisector is i*360/n degrees clockwise from straight up.
        /// </summary>
        private static (Texture2D t,Rect r)Wedge(int i,int n,Look look,float k,Color tint,bool mono=false)
        {
            var key=(mono?Bake.Mono:Bake.Wedge,n,i,(int)look);
            if(_baked.TryGetValue(key,out var hit))return hit;

            float a=360f/n;
            float half=a*0.5f*Mathf.Deg2Rad;
            float rad=i*a*Mathf.Deg2Rad;
            Vector2 bisector=new Vector2(Mathf.Sin(rad),-Mathf.Cos(rad));
            Vector2 along=new Vector2(Mathf.Cos(rad),Mathf.Sin(rad));
            Vector2 off=look==Look.Chosen?bisector*StepOut*k:Vector2.zero;

            float minX=float.MaxValue,maxX=float.MinValue,minY=float.MaxValue,maxY=float.MinValue;
            // Bounds come from nine angles across the wedge at both radii, shifted by the step-out
            // for Chosen.
            for(int s=0;s<=8;s++)
            {
                float f=Mathf.Lerp(-half,half,s/8f);
                var dir=bisector*Mathf.Cos(f)+along*Mathf.Sin(f);
                foreach(float radius in new[]{Ri,Ro})
                {
                    var p=off+dir*radius*k;
                    minX=Mathf.Min(minX,p.x);maxX=Mathf.Max(maxX,p.x);
                    minY=Mathf.Min(minY,p.y);maxY=Mathf.Max(maxY,p.y);
                }
            }
            // A 4-pixel margin leaves room for the anti-aliased edge, and floor/ceil snap the rect
            // to whole pixels.
            minX=Mathf.Floor(minX-4);minY=Mathf.Floor(minY-4);
            maxX=Mathf.Ceil(maxX+4);maxY=Mathf.Ceil(maxY+4);
            int w=(int)(maxX-minX),h=(int)(maxY-minY);

            var px=new Color32[w*h];
            float sinH=Mathf.Sin(half),cosH=Mathf.Cos(half);
            float gap=Gap*k;
            float inset=Inset*k;
            float rule=RuleW*k;
            float edge=Edge*k;
            float ro=Ro*k,ri=Ri*k;
            float dash=12f*k,dashOn=7f*k;
            float hatch=6f*k,hatchW=RuleW*k;
            for(int y=0;y<h;y++)
            {
                for(int x=0;x<w;x++)
                {
                    // Texture row 0 is drawn at the bottom of the rect, so row y maps to screen y
                    // = maxY - y - 0.5. Subtracting off returns to the unshifted wedge frame.
                    Vector2 q=new Vector2(minX+x+0.5f,maxY-y-0.5f)-off;
                    // u is distance along the bisector and v across it.
                    float u=Vector2.Dot(q,bisector);
                    float v=Vector2.Dot(q,along);
                    float r=q.magnitude;
                    float dOut=ro-r;
                    float dIn=r-ri;
                    // Distances to the two straight sides, each moved in by gap, so neighbouring
                    // wedges are 2*gap apart.
                    float dA=u*sinH-v*cosH-gap;
                    float dB=u*sinH+v*cosH-gap;
                    // The smallest of the four is the distance to the nearest edge, positive
                    // inside the wedge.
                    float d=Mathf.Min(Mathf.Min(dOut,dIn),Mathf.Min(dA,dB));
                    // One-pixel anti-aliasing: a pixel centred on the edge (d = 0) gets 0.5
                    // coverage.
                    float cover=Mathf.Clamp01(d+0.5f);
                    if(cover<=0f)
                    {
                        px[y*w+x]=new Color32(0,0,0,0);
                        continue;
                    }
                    // A rule of width rule, running inset units inside the outline.
                    float ruleA=Mathf.Clamp01(rule*0.5f+0.5f-Mathf.Abs(d-inset));
                    Color col;
                    switch(look)
                    {
                    case Look.Burst:
                        col=Color.Lerp(tint,Color.white,0.15f);
                        break;
                    case Look.Chosen:
                    {
                        col=Paper;
                        // Chosen: a paper face with an ink rim on the outline and a deep-tint
                        // inner rule (ink when mono); the rim hides the rule where they overlap.
                        float rim=Mathf.Clamp01(edge*0.5f+0.5f-d);
                        col=Color.Lerp(col,Ink,rim);
                        col=Color.Lerp(col,mono?Ink:Deep(tint),ruleA*(1f-rim));
                        break;
                    }
                    case Look.Locked:
                    {
                        col=Ink;
                        // Locked: diagonal hatching every 6k at 28% white over ink.
                        float hv=Mathf.Repeat(q.x+q.y,hatch);
                        float ha=Mathf.Clamp01(hatchW*0.5f+0.5f-Mathf.Abs(hv-hatch*0.5f));
                        col=Color.Lerp(col,Color.white,ha*0.28f);
                        // The inner rule is dashed, 7k on in each 12k. Along the arcs the dash
                        // follows arc length r*angle; along the straight sides it follows the
                        // radius.
                        float dashed=Mathf.Repeat(d==dOut||d==dIn?r*Mathf.Atan2(v,u):r,dash)<dashOn?1f:0f;
                        col=Color.Lerp(col,Color.white,ruleA*dashed);
                        break;
                    }
                    default:
                    {
                        // Plain: a dark tint body with an ink rim and a light tint rule; mono uses
                        // ink with a white rule.
                        float rim=Mathf.Clamp01(edge*0.5f+0.5f-d);
                        col=mono?Color.Lerp(Ink,Color.white,ruleA):Color.Lerp(Color.Lerp(Dark(tint),Ink,rim),Light(tint),ruleA);
                        break;
                    }
                    }
                    px[y*w+x]=(Color32)Out(new Color(col.r,col.g,col.b,cover));
                }
            }
            var tex=New(w,h);
            tex.SetPixels32(px);
            // Uploads without updating mipmaps and releases the CPU-side pixel copy.
            tex.Apply(false,true);
            return _baked[key]=(tex,new Rect(minX,minY,w,h));
        }

        /// <summary>
        /// A small triangle pointing outward from the hub: apex at 108k on the bisector, base at
        /// 86k and 23k wide, so it crosses the hub's edge at 88k.
        /// </summary>
        private static (Texture2D t,Rect r)Tip(int i,int n,float k)
        {
            var key=(Bake.Tip,n,i,0);
            if(_baked.TryGetValue(key,out var hit))return hit;

            float rad=i*(360f/n)*Mathf.Deg2Rad;
            Vector2 bisector=new Vector2(Mathf.Sin(rad),-Mathf.Cos(rad));
            Vector2 along=new Vector2(Mathf.Cos(rad),Mathf.Sin(rad));
            Vector2 apex=bisector*108f*k;
            Vector2 b1=bisector*86f*k+along*11.5f*k;
            Vector2 b2=bisector*86f*k-along*11.5f*k;
            float minX=Mathf.Floor(Mathf.Min(apex.x,Mathf.Min(b1.x,b2.x))-4f);
            float maxX=Mathf.Ceil(Mathf.Max(apex.x,Mathf.Max(b1.x,b2.x))+4f);
            float minY=Mathf.Floor(Mathf.Min(apex.y,Mathf.Min(b1.y,b2.y))-4f);
            float maxY=Mathf.Ceil(Mathf.Max(apex.y,Mathf.Max(b1.y,b2.y))+4f);
            int w=(int)(maxX-minX),h=(int)(maxY-minY);
            var px=new Color32[w*h];
            float line=2.5f*k;
            for(int y=0;y<h;y++)
            {
                for(int x=0;x<w;x++)
                {
                    Vector2 q=new Vector2(minX+x+0.5f,maxY-y-0.5f);
                    // Minimum of three edge distances, positive inside the triangle.
                    float d=Mathf.Min(Mathf.Min(EdgeDist(q,apex,b1,b2),EdgeDist(q,b1,b2,apex)),EdgeDist(q,b2,apex,b1));
                    // Coverage reaches half the outline width past the edges, so the outline
                    // straddles them.
                    float cover=Mathf.Clamp01(d+line*0.5f+0.5f);
                    if(cover<=0f)
                    {
                        px[y*w+x]=new Color32(0,0,0,0);
                        continue;
                    }
                    // An ink band of width line around each edge, paper deeper inside, and ink
                    // anywhere outside.
                    Color col=Color.Lerp(Paper,Ink,Mathf.Clamp01(line*0.5f+0.5f-Mathf.Abs(d)));
                    if(d<0f)col=Ink;
                    px[y*w+x]=(Color32)Out(new Color(col.r,col.g,col.b,cover));
                }
            }
            var tex=New(w,h);
            tex.SetPixels32(px);
            tex.Apply(false,true);
            return _baked[key]=(tex,new Rect(minX,minY,w,h));
        }

        /// Signed distance from the edge a-b, positive on the side of c.
        private static float EdgeDist(Vector2 q,Vector2 a,Vector2 b,Vector2 c)
        {
            Vector2 d=(b-a).normalized;
            Vector2 nrm=new Vector2(-d.y,d.x);
            // Turning the normal toward c makes the sign independent of the order of the
            // triangle's vertices.
            if(Vector2.Dot(c-a,nrm)<0f)nrm=-nrm;
            return Vector2.Dot(q-a,nrm);
        }

        /// <summary>
        /// The pulse outline for slot i, baked with or without the full step-out.
        /// </summary>
        private static (Texture2D t,Rect r)Halo(int i,int n,bool stepped,float k)
        {
            var key=(Bake.Halo,n,i,stepped?1:0);
            if(_baked.TryGetValue(key,out var hit))return hit;

            float a=360f/n;
            float half=a*0.5f*Mathf.Deg2Rad;
            float rad=i*a*Mathf.Deg2Rad;
            Vector2 bisector=new Vector2(Mathf.Sin(rad),-Mathf.Cos(rad));
            Vector2 along=new Vector2(Mathf.Cos(rad),Mathf.Sin(rad));
            Vector2 off=stepped?bisector*StepOut*k:Vector2.zero;
            // The outline lies 5k outside the wedge, so it needs a wider margin than the wedge's 4
            // pixels.
            float pad=12f*k;

            float minX=float.MaxValue,maxX=float.MinValue,minY=float.MaxValue,maxY=float.MinValue;
            for(int s=0;s<=8;s++)
            {
                float f=Mathf.Lerp(-half,half,s/8f);
                var dir=bisector*Mathf.Cos(f)+along*Mathf.Sin(f);
                foreach(float radius in new[]{Ri,Ro})
                {
                    var p=off+dir*radius*k;
                    minX=Mathf.Min(minX,p.x);maxX=Mathf.Max(maxX,p.x);
                    minY=Mathf.Min(minY,p.y);maxY=Mathf.Max(maxY,p.y);
                }
            }
            minX=Mathf.Floor(minX-pad);minY=Mathf.Floor(minY-pad);
            maxX=Mathf.Ceil(maxX+pad);maxY=Mathf.Ceil(maxY+pad);
            int w=(int)(maxX-minX),h=(int)(maxY-minY);

            var px=new Color32[w*h];
            float sinH=Mathf.Sin(half),cosH=Mathf.Cos(half);
            float gap=Gap*k;
            float ro=Ro*k,ri=Ri*k;
            float width=3f*k;
            float at=-5f*k;
            for(int y=0;y<h;y++)
            {
                for(int x=0;x<w;x++)
                {
                    Vector2 q=new Vector2(minX+x+0.5f,maxY-y-0.5f)-off;
                    float u=Vector2.Dot(q,bisector);
                    float v=Vector2.Dot(q,along);
                    float r=q.magnitude;
                    float d=Mathf.Min(Mathf.Min(ro-r,r-ri),Mathf.Min(u*sinH-v*cosH-gap,u*sinH+v*cosH-gap));
                    // A 3k-wide line centred 5 units outside the wedge outline; alpha is the only
                    // channel that varies, so GUI.color sets the pulse strength.
                    float alpha=Mathf.Clamp01(width*0.5f+0.5f-Mathf.Abs(d-at));
                    px[y*w+x]=(Color32)Out(new Color(Paper.r,Paper.g,Paper.b,alpha));
                }
            }
            var tex=New(w,h);
            tex.SetPixels32(px);
            tex.Apply(false,true);
            return _baked[key]=(tex,new Rect(minX,minY,w,h));
        }

        /// <summary>
        /// The stick marker: a square of side 14k, at least 4 pixels, holding a diamond.
        /// </summary>
        private static Texture2D Diamond(float k)
        {
            if(_diamond!=null)return _diamond;
            int size=Mathf.Max(4,Mathf.CeilToInt(14f*k));
            var px=new Color32[size*size];
            float c=size*0.5f;
            float reach=size*0.5f-0.5f;
            float rim=2.5f*k;
            for(int y=0;y<size;y++)
            {
                for(int x=0;x<size;x++)
                {
                    // d is the inward distance from the diamond's edge, using the sum of the
                    // absolute x and y offsets from the centre.
                    float d=reach-(Mathf.Abs(x+0.5f-c)+Mathf.Abs(y+0.5f-c));
                    float alpha=Mathf.Clamp01(d+0.5f);
                    // An ink band 2.5k wide inside the edge, paper at the centre.
                    Color col=d<rim?Ink:Paper;
                    px[y*size+x]=(Color32)Out(new Color(col.r,col.g,col.b,alpha));
                }
            }
            _diamond=New(size,size);
            _diamond.SetPixels32(px);
            _diamond.Apply(false,true);
            return _diamond;
        }

        /// <summary>
        /// A filled ink disc of radius HubR*k with an anti-aliased edge.
        /// </summary>
        private static Texture2D Hub(float k)
        {
            if(_hub!=null)return _hub;
            float hr=HubR*k;
            // Two pixels of margin per side, matching the rect Draw and DrawGuns use.
            int size=Mathf.CeilToInt(hr*2f+4f);
            var px=new Color32[size*size];
            float c=size*0.5f;
            for(int y=0;y<size;y++)
            {
                for(int x=0;x<size;x++)
                {
                    float d=new Vector2(x+0.5f-c,y+0.5f-c).magnitude;
                    float alpha=Mathf.Clamp01(hr-d+0.5f);
                    if(alpha<=0f)px[y*size+x]=new Color32(0,0,0,0);
                    else px[y*size+x]=(Color32)Out(new Color(Ink.r,Ink.g,Ink.b,alpha));
                }
            }
            _hub=New(size,size);
            _hub.SetPixels32(px);
            _hub.Apply(false,true);
            return _hub;
        }

        /// <summary>
        /// A white ring at HubRule; it is tinted at draw time.
        /// </summary>
        private static Texture2D HubRing(float k)
        {
            if(_hubRing!=null)return _hubRing;
            float hr=HubR*k;
            float at=HubRule*k;
            float rule=RuleW*k;
            int size=Mathf.CeilToInt(hr*2f+4f);
            var px=new Color32[size*size];
            float c=size*0.5f;
            for(int y=0;y<size;y++)
            {
                for(int x=0;x<size;x++)
                {
                    float d=new Vector2(x+0.5f-c,y+0.5f-c).magnitude;
                    float alpha=Mathf.Clamp01(rule*0.5f+0.5f-Mathf.Abs(d-at));
                    // Pure white needs no colour-space conversion, so Out is skipped.
                    px[y*size+x]=new Color32(255,255,255,(byte)(alpha*255f));
                }
            }
            _hubRing=New(size,size);
            _hubRing.SetPixels32(px);
            _hubRing.Apply(false,true);
            return _hubRing;
        }

        /// <summary>
        /// A padlock mask in white, drawn tinted by GUI.color.
        /// </summary>
        private static Texture2D Lock(float k)
        {
            if(_lock!=null)return _lock;
            int w=Mathf.CeilToInt(22f*k);
            int h=Mathf.CeilToInt(26f*k);
            var px=new Color32[w*h];
            float body=h*0.55f;
            float arc=6.5f*k;
            float thick=3f*k;
            float cx=w*0.5f;
            for(int y=0;y<h;y++)
            {
                for(int x=0;x<w;x++)
                {
                    float fx=x+0.5f;
                    // fy is measured from the visual top, since row 0 is drawn at the bottom.
                    float fy=h-(y+0.5f);
                    float on=0f;
                    // The body fills the lower 45% of the height, with a 5% side margin.
                    if(fy>=body&&fy<=h-0.5f&&fx>=w*0.05f&&fx<=w*0.95f)on=1f;
                    float sy=fy-(body-1f*k);
                    float sx=fx-cx;
                    float dist=new Vector2(sx,Mathf.Min(0f,sy)).magnitude;
                    // Above the body, an arc of radius 6.5k and width 3k forms the shackle's
                    // curve.
                    if(sy<=0f&&Mathf.Abs(dist-arc)<=thick*0.5f)on=1f;
                    // Short straight legs, 1 pixel tall, join the arc to the body.
                    if(sy>0f&&fy<body+1f&&Mathf.Abs(Mathf.Abs(sx)-arc)<=thick*0.5f)on=1f;
                    px[y*w+x]=new Color32(255,255,255,(byte)(on*255f));
                }
            }
            _lock=New(w,h);
            _lock.SetPixels32(px);
            _lock.Apply(false,true);
            return _lock;
        }
    }
}
