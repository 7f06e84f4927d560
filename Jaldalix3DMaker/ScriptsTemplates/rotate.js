/* rotate.js - a small 360-degree viewer for the frames exported by Jaldalix 3D Maker.
   Plain ES5, no libraries. Usage: new Rotator(element, { imageExtension: '.jpg', horizontalFrames: 36 });
   Frames are img/001.jpg, img/002.jpg, ...; frame (row r, column c) is number r * horizontalFrames + c + 1.
   Zoom (mouse wheel, double click or the corner button) shows the same frame from img_zoom/; drag to pan.
   Both templates use this script; the simple one sets maxZoom: 1, which turns zoom off. */
(function (window, document) {
  'use strict';

  var DEFAULTS = {
    imageFolder: 'img/', zoomFolder: 'img_zoom/', imageExtension: '.jpg',
    horizontalFrames: 60, verticalFrames: 1,
    speed: 0.3,            // auto-rotation in frames per tick (1/60 s); positive counts frames up, negative down
    brake: 0.23,           // share of the spin speed lost per tick after a drag is let go (0 = never stops)
    invertControl: false,  // dragging turns the other way
    hint: '',              // text shown until the first interaction
    clickFree: false,      // moving the mouse over the viewer turns it without holding the button
    autostart: true, delay: 0, duration: 0,   // seconds; duration 0 = no limit
    openingSpeed: 0, openingDuration: 0,       // a spin (frames per tick) for some seconds right after loading
    partTurn: false,       // the frames cover part of a turn: stop at the first and last column
    loadingOnClick: false, // load the frames only when the viewer is clicked
    maxZoom: 2             // largest zoom factor (the img_zoom/ frames are this many times larger)
  };
  var TICK = 1000 / 60;
  var raf = window.requestAnimationFrame || function (f) { window.setTimeout(f, TICK); };

  function now() { return new Date().getTime(); }
  function clamp(v, a, b) { return v < a ? a : v > b ? b : v; }
  function pad(n) { return n < 10 ? '00' + n : n < 100 ? '0' + n : '' + n; }
  function css(el, styles) { for (var k in styles) el.style[k] = styles[k]; return el; }
  function on(el, types, fn) {
    types = types.split(' ');
    for (var i = 0; i < types.length; i++) el.addEventListener(types[i], fn, false);
  }

  function Rotator(el, options) {
    var self = this, o = {}, k;
    if (!el) return;
    for (k in DEFAULTS) o[k] = DEFAULTS[k];
    for (k in options) if (options.hasOwnProperty(k)) o[k] = options[k];
    this.o = o; this.el = el;
    this.cols = Math.max(1, Math.round(o.horizontalFrames));
    this.rows = Math.max(1, Math.round(o.verticalFrames));
    this.zoom = 1; this.zx = 0; this.zy = 0; // zoom factor and the zoomed frame's offset in pixels
    this.col = 0; this.row = 0; this.dir = 1; this.velocity = 0; this.frame = -1;
    this.frames = []; this.loading = false; this.loaded = false; this.interacted = false; this.drag = null;

    css(el, { position: 'relative', display: 'inline-block', maxWidth: '100%', overflow: 'hidden',
      lineHeight: '0', userSelect: 'none', touchAction: 'none', cursor: o.loadingOnClick ? 'pointer' : 'progress' });
    this.img = css(document.createElement('img'), { display: 'block', maxWidth: '100%' });
    this.img.alt = '';
    this.img.draggable = false;
    el.appendChild(this.img);
    this.msg = css(document.createElement('div'), { position: 'absolute', left: '0', right: '0', top: '45%',
      textAlign: 'center', lineHeight: 'normal', pointerEvents: 'none' });
    this.msgText = css(document.createElement('span'), { background: 'rgba(0,0,0,0.55)', color: '#fff',
      font: '14px sans-serif', padding: '6px 12px', borderRadius: '4px' });
    this.msg.appendChild(this.msgText);
    el.appendChild(this.msg);
    this.big = css(document.createElement('img'), { position: 'absolute', display: 'none', maxWidth: 'none' });
    this.big.alt = '';
    this.big.draggable = false;
    el.appendChild(this.big);
    this.button = css(document.createElement('div'), { position: 'absolute', right: '8px', bottom: '8px',
      width: '28px', height: '28px', lineHeight: '28px', textAlign: 'center', font: 'bold 20px sans-serif',
      background: 'rgba(255,255,255,0.8)', color: '#333', borderRadius: '4px', cursor: 'pointer', display: 'none' });
    this.button.textContent = '+';
    el.appendChild(this.button);
    this.show();

    on(el, 'mousedown', function (e) { if (e.button === 0) { e.preventDefault(); self.press(e.clientX, e.clientY); } });
    on(document, 'mousemove', function (e) { self.move(e.clientX, e.clientY); });
    on(document, 'mouseup', function () { self.release(); });
    on(el, 'mousemove', function (e) {
      if (o.clickFree && self.loaded && !self.drag) self.press(e.clientX, e.clientY);
    });
    on(el, 'mouseleave', function () { if (o.clickFree) self.release(); });
    on(el, 'touchstart', function (e) { self.press(e.touches[0].clientX, e.touches[0].clientY); });
    on(el, 'touchmove', function (e) {
      if (self.drag) { e.preventDefault(); self.move(e.touches[0].clientX, e.touches[0].clientY); }
    });
    on(el, 'touchend touchcancel', function () { self.release(); });
    on(el, 'dragstart', function (e) { e.preventDefault(); });
    on(this.button, 'mousedown touchstart dblclick', function (e) { e.stopPropagation(); });
    on(this.button, 'click', function () { self.zoomTo(self.zoom > 1 ? 1 : o.maxZoom); });
    on(el, 'dblclick', function (e) { self.zoomAt(self.zoom > 1 ? 1 : o.maxZoom, e); });
    on(el, 'wheel', function (e) {
      if (self.zoomAt(self.zoom * (e.deltaY < 0 ? 1.25 : 0.8), e) || self.zoom > 1) e.preventDefault();
    });

    if (o.loadingOnClick) this.say('Click to load'); else this.load();
  }

  Rotator.prototype.url = function (i) { return this.o.imageFolder + pad(i + 1) + this.o.imageExtension; };

  Rotator.prototype.say = function (text) {
    this.msgText.textContent = text;
    this.msg.style.display = text ? 'block' : 'none';
  };

  // Shows the frame for the current row and column, if it changed.
  Rotator.prototype.show = function () {
    var i = this.row * this.cols + Math.min(Math.floor(this.col), this.cols - 1);
    if (i !== this.frame) { this.frame = i; this.img.src = this.url(i); }
  };

  // Preloads every frame, showing the progress, then starts the animation.
  Rotator.prototype.load = function () {
    var self = this, total = this.cols * this.rows, done = 0, i, image;
    function loaded() {
      done++;
      self.say('Loading ' + Math.round(done / total * 100) + '%');
      if (done === total) self.start();
    }
    this.loading = true;
    this.el.style.cursor = 'progress';
    this.say('Loading 0%');
    for (i = 0; i < total; i++) {
      image = new Image();
      image.onload = image.onerror = loaded;
      image.src = this.url(i);
      this.frames.push(image);
    }
  };

  Rotator.prototype.start = function () {
    var self = this;
    this.loaded = true;
    this.el.style.cursor = 'move';
    this.say(this.o.hint);
    if (this.o.maxZoom > 1) this.button.style.display = 'block';
    this.t0 = this.last = now();
    raf(function loop() { self.tick(); raf(loop); });
  };

  // The speed of the automatic rotation s seconds after loading (0 when there is none).
  Rotator.prototype.autoSpeed = function (s) {
    var o = this.o, opening = o.openingSpeed && o.openingDuration ? +o.openingDuration : 0;
    if (this.interacted) return 0;
    if (s < opening) return +o.openingSpeed;
    s -= opening;
    if (!o.autostart || s < o.delay || (o.duration > 0 && s >= +o.delay + +o.duration)) return 0;
    return +o.speed;
  };

  Rotator.prototype.tick = function () {
    var t = now(), dt = Math.min((t - this.last) / TICK, 5), v;
    this.last = t;
    if (this.drag) return;
    v = this.autoSpeed((t - this.t0) / 1000) * this.dir;
    if (!v && Math.abs(this.velocity) > 0.01) {
      this.velocity *= Math.pow(1 - clamp(this.o.brake, 0, 1), dt);
      v = this.velocity;
    }
    if (v) this.turn(v * dt, true);
  };

  // Moves by d columns: wraps around, or with partTurn stops (bounces when auto) at the ends.
  Rotator.prototype.turn = function (d, auto) {
    var n = this.cols, c = this.col + d;
    if (this.o.partTurn) {
      if (c < 0 || c > n - 1) {
        c = clamp(c, 0, n - 1);
        if (auto) this.dir = -this.dir;
        this.velocity = 0;
      }
    } else {
      c = ((c % n) + n) % n;
    }
    this.col = c;
    this.show();
  };

  Rotator.prototype.interact = function () {
    this.interacted = true;
    this.velocity = 0;
    this.say('');
  };

  Rotator.prototype.press = function (x, y) {
    if (!this.loaded) {
      if (this.o.loadingOnClick && !this.loading) this.load();
      return;
    }
    this.interact();
    this.drag = { x: x, y: y, row: this.row, t: now(), zx: this.zx, zy: this.zy };
  };

  Rotator.prototype.move = function (x, y) {
    var drag = this.drag, t = now(), d, rows = this.rows;
    if (!drag) return;
    if (this.zoom > 1) { // pan the zoomed frame
      this.zx = drag.zx + x - drag.x; this.zy = drag.zy + y - drag.y;
      return this.placeZoom();
    }
    // Dragging across the whole width turns once around; across the height goes through all rows.
    d = (x - drag.x) / Math.max(this.el.offsetWidth, 1) * this.cols * (this.o.invertControl ? -1 : 1);
    this.velocity = d / Math.max((t - drag.t) / TICK, 1);
    drag.x = x; drag.t = t;
    this.row = clamp(Math.round(drag.row + (y - drag.y) / Math.max(this.el.offsetHeight, 1) * rows), 0, rows - 1);
    this.turn(d, false);
  };

  // Lets go of a drag; the spin goes on and slows down by brake, unless the pointer had stopped.
  Rotator.prototype.release = function () {
    if (!this.drag) return;
    if (now() - this.drag.t > 100) this.velocity = 0;
    this.drag = null;
  };

  // Zooms around the mouse position of event e; returns whether the zoom changed.
  Rotator.prototype.zoomAt = function (z, e) {
    var r = this.el.getBoundingClientRect();
    return this.zoomTo(z, e.clientX - r.left, e.clientY - r.top);
  };

  // Zooms to factor z (1..maxZoom), keeping the point (cx, cy) of the viewer in place (default: centre).
  Rotator.prototype.zoomTo = function (z, cx, cy) {
    var self = this, old = this.zoom, big, frame = this.frame;
    z = z < 1.01 ? 1 : Math.min(z, this.o.maxZoom);
    if (!this.loaded || z === old) return false;
    this.interact();
    if (cx === undefined) { cx = this.img.offsetWidth / 2; cy = this.img.offsetHeight / 2; }
    this.zx = cx - (cx - this.zx) * z / old;
    this.zy = cy - (cy - this.zy) * z / old;
    this.zoom = z;
    if (old === 1) { // show the normal frame enlarged until the large one has loaded
      this.big.src = this.img.src;
      big = new Image();
      big.onload = function () { if (self.zoom > 1 && self.frame === frame) self.big.src = big.src; };
      big.src = this.o.zoomFolder + pad(frame + 1) + this.o.imageExtension;
    }
    this.placeZoom();
    return true;
  };

  // Sizes and places the zoomed frame, keeping it over the whole viewer.
  Rotator.prototype.placeZoom = function () {
    var w = this.img.offsetWidth, h = this.img.offsetHeight, z = this.zoom;
    this.button.textContent = z > 1 ? '\u2212' : '+';
    this.el.style.cursor = z > 1 ? 'all-scroll' : 'move';
    if (z <= 1) { this.zx = this.zy = 0; this.big.style.display = 'none'; return; }
    this.zx = clamp(this.zx, w - w * z, 0);
    this.zy = clamp(this.zy, h - h * z, 0);
    css(this.big, { display: 'block', left: this.zx + 'px', top: this.zy + 'px',
      width: w * z + 'px', height: h * z + 'px' });
  };

  window.Rotator = Rotator;
})(window, document);
