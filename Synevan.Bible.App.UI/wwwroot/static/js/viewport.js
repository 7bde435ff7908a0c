// Developer tool: shows the app at a phone or tablet width and switches between its pages.
const sizes = { Phone: [390, 844], Tablet: [820, 1180], Full: null };
const pages = ['', 'bible', 'search', 'settings'];
let bar = null;

function resize(size) {
    const app = document.querySelector('app') ?? document.body;
    app.style.cssText = size
        ? `display:block;width:${size[0]}px;height:${size[1]}px;margin:0 auto;overflow:hidden;outline:1px solid #888;transform:translateZ(0)`
        : '';
}

export function attach(dotnetRef) {
    detach();
    bar = document.createElement('div');
    bar.style.cssText = 'position:fixed;right:8px;bottom:8px;z-index:99999;display:flex;gap:4px;font:12px sans-serif';
    for (const [name, size] of Object.entries(sizes)) {
        const button = document.createElement('button');
        button.textContent = name;
        button.onclick = () => resize(size);
        bar.append(button);
    }
    const select = document.createElement('select');
    select.append(...pages.map(p => new Option('/' + p, p)));
    select.onchange = () => dotnetRef.invokeMethodAsync('ShowPage', select.value);
    bar.append(select);
    document.body.append(bar);
}

export function detach() {
    bar?.remove();
    bar = null;
    resize(null);
}
